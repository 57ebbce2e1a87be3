using UnityEngine;
using UnityEngine.UI;

namespace StandverseCards.Cutscene
{
    /// <summary>A UI graphic that draws one CineMesh: the view fills M, then Commit hands it to the canvas.</summary>
    internal sealed class CineGraphic : MaskableGraphic
    {
        internal readonly CineMesh M = new CineMesh();
        private Texture tex;

        /// <summary>The texture the mesh's UVs sample; none draws plain vertex colours.</summary>
        internal Texture Tex
        {
            get { return tex; }
            set { tex = value; SetMaterialDirty(); }
        }

        public override Texture mainTexture => tex != null ? tex : s_WhiteTexture;

        internal void Commit() { SetVerticesDirty(); }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            for (int i = 0; i < M.Nv; i++) vh.AddVert(M.P[i], M.C[i], M.UV[i]);
            for (int i = 0; i + 2 < M.Nt; i += 3) vh.AddTriangle(M.T[i], M.T[i + 1], M.T[i + 2]);
        }
    }
}
