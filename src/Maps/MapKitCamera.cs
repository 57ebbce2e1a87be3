using System;
using UnityEngine;

namespace StandverseCards.Maps
{
    /// <summary>
    /// Give a throwaway MainCam to callers that need one synchronously while MainCam.instance (or its
    /// camera) is still missing; the previous instance is restored afterwards.
    /// </summary>
    internal static class MapKitCamera
    {
        internal static T Run<T>(Func<T> build)
        {
            GameObject tmp = null;
            MainCam prev = MainCam.instance;
            try
            {
                // A MainCam without a camera is also replaced for the build.
                if (MainCam.instance == null || MainCam.instance.cam == null)
                {
                    // Hidden and never saved: it only exists for the duration of the build.
                    tmp = new GameObject("dalvovik-mapkit-cam") { hideFlags = HideFlags.HideAndDontSave };
                    tmp.SetActive(false);
                    MainCam m = tmp.AddComponent<MainCam>();
                    m.cam = tmp.AddComponent<Camera>();
                    MainCam.instance = m;
                }
                return build();
            }
            finally
            {
                if (tmp != null) { MainCam.instance = prev; UnityEngine.Object.DestroyImmediate(tmp); }
            }
        }
    }
}
