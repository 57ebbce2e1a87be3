// Stand-in for ROUNDS (host game): small parts of players, bullets, skins and the face creator.
using UnityEngine;

public class Holdable : MonoBehaviour
{
}

public class SpawnedAttack : MonoBehaviour
{
    public Player spawner;
    public void SetColor(Color color)
    {
        var hit = GetComponent<ProjectileHit>();
        if (hit != null) hit.projectileColor = color;
    }
}

public class RemoveAfterSeconds : MonoBehaviour
{
    public float seconds = 5f;
    float alive;
    void Update() { alive += TimeHandler.deltaTime; if (alive >= seconds) Destroy(gameObject); }
}

public class Unparent : MonoBehaviour
{
    public Transform parent;
}

public class SyncPlayerMovement : MonoBehaviour
{
    float dontSyncUntil;
    public void SetDontSyncFor(float time) { dontSyncUntil = Time.time + time; }
}

public class NetworkPhysicsObject : MonoBehaviour { }

public class PhotonMapObject : MonoBehaviour { }

public class SFPolygon : MonoBehaviour { }

public class PlayerSkinHandler : MonoBehaviour { }

public class PlayerSkin : MonoBehaviour
{
    public Color color;
    public Color backgroundColor;
}

public static class PlayerSkinBank
{
    static readonly Color[] palette = { new Color(1f, 0.45f, 0.15f), new Color(0.2f, 0.5f, 1f), new Color(0.9f, 0.2f, 0.2f), new Color(0.3f, 0.8f, 0.3f) };
    static PlayerSkin[] skins = new PlayerSkin[palette.Length];

    public static PlayerSkin GetPlayerSkinColors(int team)
    {
        // Any team number wraps onto four fixed colours here rather than the game's skin assets:
        // team 5 gives entry 1, team -1 gives entry 3, and each skin object is made once and
        // reused.
        int i = ((team % palette.Length) + palette.Length) % palette.Length;
        if (skins[i] == null)
        {
            skins[i] = new GameObject("PlayerSkin_" + i).AddComponent<PlayerSkin>();
            skins[i].color = palette[i];
            skins[i].backgroundColor = palette[i] * 0.6f;
        }
        return skins[i];
    }
}

public class PlayerFace
{
    public int eyeID, mouthID, detailID, detail2ID;
    public Vector2 eyeOffset, mouthOffset, detailOffset, detail2Offset;
}

public class CharacterCreatorHandler : MonoBehaviour
{
    public static CharacterCreatorHandler instance;
    public PlayerFace[] selectedPlayerFaces = new PlayerFace[0];
}

public class CharacterCreatorItemLoader : MonoBehaviour
{
    public static CharacterCreatorItemLoader instance;
    public CharacterItem[] eyes, mouths, accessories;
}
