// Stand-in for ROUNDS (host game): the map holder and its art, the main camera, the time scale, game feel and sound options.
using UnityEngine;

public class Map : MonoBehaviour
{
    public bool hasEntered;

    // The current map's enabled solid colliders (players stand on them, bullets hit them); null without a map.
    internal static Collider2D[] Solids()
    {
        var m = MapManager.Current;
        return m == null ? null : System.Array.FindAll(m.GetComponentsInChildren<Collider2D>(), c => c.enabled && !c.isTrigger);
    }
}

public class MapWrapper
{
    public Map Map;
    public MapWrapper(Map map) { Map = map; }
}

public class MapManager : MonoBehaviour
{
    static MapManager inst;
    public static MapManager instance
    {
        get { if (inst == null) inst = new GameObject("MapManager").AddComponent<MapManager>(); return inst; }
    }
    public MapWrapper currentMap;
    internal MapsExt.CustomMap customMap;
    internal static Map Current => inst != null && inst.currentMap != null && inst.currentMap.Map != null ? inst.currentMap.Map : null;
}

public class MainCam : MonoBehaviour
{
    public static MainCam instance;
    public Camera cam;
    void Awake() { if (instance == null) instance = this; if (cam == null) cam = GetComponent<Camera>(); }
}

public class TimeHandler : MonoBehaviour
{
    public static float timeScale = 1f;
    public static float deltaTime => Time.deltaTime * timeScale;
    public static float fixedDeltaTime => Time.fixedDeltaTime * timeScale;
}

public class CharacterItem : MonoBehaviour
{
    public Sprite sprite;
    public Vector2 offset;
    public float scale = 1f;
}

public class CharacterCreatorItemEquipper : MonoBehaviour
{
    public GameObject itemParent;
    public GameObject defaultEyes;
    public GameObject defaultMouth;
    public float scaleM = 1f;
}

public class ArtInstance
{
    public ParticleSystem[] parts;
}

public class ArtHandler : MonoBehaviour
{
    public static ArtHandler instance;
    public ArtInstance[] arts = new ArtInstance[0];
    void Awake() { instance = this; }
}

public static class GamefeelManager
{
    /// <summary>
    /// Does nothing here; in the game it shakes the screen in the given direction.
    /// </summary>
    public static void GameFeel(Vector2 direction) { }
}

public static class Optionshandler
{
    public static float vol_Master = 1f;
    public static float vol_Sfx = 1f;
}
