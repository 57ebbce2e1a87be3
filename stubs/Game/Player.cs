// Stand-in for ROUNDS (host game): the player, the player list and the player spawner.
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;

public class Player : MonoBehaviour
{
    public int playerID;
    public int teamID;
    public CharacterData data;
    public int colorID() => teamID;
}

public class PlayerManager : MonoBehaviour
{
    static PlayerManager inst;
    public static PlayerManager instance
    {
        get { if (inst == null) { inst = new GameObject("PlayerManager").AddComponent<PlayerManager>(); } return inst; }
    }
    public List<Player> players = new List<Player>();

    public Player GetPlayerWithID(int id) => players.FirstOrDefault(p => p != null && p.playerID == id);
    public Player[] GetPlayersInTeam(int team) => players.Where(p => p != null && p.teamID == team).ToArray();

    /// <summary>
    /// needVision is ignored here, so a player behind a wall can still be returned.
    /// </summary>
    public Player GetClosestPlayer(Vector2 pos, bool needVision = false)
    {
        Player best = null; float bd = float.MaxValue;
        foreach (var p in players)
        {
            if (p == null || p.data == null || p.data.dead) continue;
            float d = Vector2.Distance(pos, p.transform.position);
            if (d < bd) { bd = d; best = p; }
        }
        return best;
    }
}

// The game's spawner: builds a player the way the character prefab is laid out.
public class PlayerAssigner : MonoBehaviour
{
    static PlayerAssigner inst;
    public static PlayerAssigner instance
    {
        get { if (inst == null) { inst = new GameObject("PlayerAssigner").AddComponent<PlayerAssigner>(); } return inst; }
    }

    /// <summary>
    /// Builds the player from bare components, not the game's networked prefab; a negative team
    /// gives each player its own team equal to its index (third player: id 2, team 2).
    /// </summary>
    public Player CreatePlayer(int teamID, Vector3 position)
    {
        var pm = PlayerManager.instance;
        int id = pm.players.Count;
        var go = new GameObject("Player_" + id);
        go.transform.position = position;
        var view = go.AddComponent<PhotonView>();
        var data = go.AddComponent<CharacterData>();
        data.mainCol = go.AddComponent<CircleCollider2D>();
        var player = go.AddComponent<Player>();
        player.data = data; data.player = player; data.view = view;
        data.stats = go.AddComponent<CharacterStatModifiers>();
        data.input = go.AddComponent<GeneralInput>();
        data.playerVel = go.AddComponent<PlayerVelocity>();
        go.AddComponent<Gravity>();
        data.jump = go.AddComponent<PlayerJump>();
        go.AddComponent<PlayerMovement>();
        go.AddComponent<PlayerCollision>();
        data.healthHandler = go.AddComponent<HealthHandler>();
        data.block = go.AddComponent<Block>();
        data.silenceHandler = go.AddComponent<SilenceHandler>();
        data.stunHandler = go.AddComponent<StunHandler>();
        data.weaponHandler = go.AddComponent<WeaponHandler>();
        var gunObj = new GameObject("Gun");
        gunObj.transform.SetParent(go.transform, false);
        var gun = gunObj.AddComponent<Gun>();
        gun.player = player; gunObj.AddComponent<Holdable>();
        var shoot = new GameObject("ShootPosition").transform;
        shoot.SetParent(gunObj.transform, false);
        shoot.localPosition = new Vector3(0.9f, 0f, 0f);
        gun.shootPosition = shoot;
        var ammo = new GameObject("Ammo");
        ammo.transform.SetParent(gunObj.transform, false);
        ammo.AddComponent<GunAmmo>().gun = gun;
        data.weaponHandler.gun = gun;
        player.playerID = id;
        player.teamID = teamID < 0 ? id : teamID;
        data.isPlaying = true;
        pm.players.Add(player);
        return player;
    }
}
