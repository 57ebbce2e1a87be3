// Stand-in for ROUNDS (host game): a bullet's flight, its trail that finds what it hits, and the hit.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class HitInfo
{
    public Vector2 point;
    public Vector2 normal;
    public Collider2D collider;
    public Transform transform;
}

public enum HasToReturn { hasToReturn, canContinue }

public class ProjectileHit : MonoBehaviour
{
    public Player ownPlayer;
    public GameObject ownWeapon;
    public float damage = 55f;
    public float dealDamageMultiplierr = 1f;
    public float force = 1f;
    public bool destroyOnBlock;
    public Color projectileColor = Color.black;
    public PhotonView view;
    public List<HealthHandler> playersHit = new List<HealthHandler>();
    internal bool hasControl = true;

    void Awake() { view = GetComponent<PhotonView>(); }

    public void AddPlayerToHeld(HealthHandler health) { if (!playersHit.Contains(health)) playersHit.Add(health); }
    public void RemoveOwnPlayerFromPlayersHit() { if (ownPlayer != null) playersHit.Remove(ownPlayer.data.healthHandler); }

    public void Hit(HitInfo hit, bool forceCall = false)
    {
        int viewID = -1;
        bool wasBlocked = false;
        var hh = hit.transform != null ? hit.transform.GetComponent<HealthHandler>() : null;
        if (hh != null)
        {
            viewID = hh.GetComponent<PhotonView>().ViewID;
            var block = hh.GetComponent<Block>();
            wasBlocked = block != null && block.IsBlocking();
        }
        var move = GetComponent<MoveTransform>();
        // RPCA_DoHit runs directly on this machine here; in the game it is sent as a Photon RPC.
        RPCA_DoHit(hit.point, hit.normal, move != null ? (Vector2)move.velocity : Vector2.zero, viewID, hh == null && hit.collider != null ? hit.collider.GetInstanceID() : -1, wasBlocked);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_DoHit(Vector2 hitPoint, Vector2 hitNormal, Vector2 vel, int viewID = -1, int colliderID = -1, bool wasBlocked = false)
    {
        var view = viewID != -1 ? PhotonView.Find(viewID) : null;
        var hh = view != null ? view.GetComponent<HealthHandler>() : null;
        var col = view == null && colliderID != -1 ? Array.Find(Map.Solids() ?? new Collider2D[0], c => c.GetInstanceID() == colliderID) : null;
        var info = new HitInfo { point = hitPoint, normal = hitNormal, collider = col, transform = view != null ? view.transform : col != null ? col.transform : null };
        float dmg = damage * dealDamageMultiplierr;
        if (hh != null && !wasBlocked)
        {
            hh.CallTakeDamage(vel.normalized * dmg, hitPoint, ownWeapon, ownPlayer);
            if (force != 0f) hh.TakeForce(vel.normalized * force * dmg * 10f);
        }
        else if (hh == null && info.transform != null) info.transform.GetComponentInParent<Damagable>()?.CallTakeDamage(vel.normalized * dmg, hitPoint, ownWeapon, ownPlayer);
        var reflect = GetComponent<RayHitReflect>();
        if (hh == null && reflect != null && reflect.DoHitEffect(info) == HasToReturn.hasToReturn) return;
        Destroy(gameObject);
    }
}

public class MoveTransform : MonoBehaviour
{
    public Vector3 velocity;
    public Vector3 localForce = new Vector3(0f, 0f, 60f);
    public float gravity = 30f;
    public float multiplier = 1f;
    internal float simulationSpeed = 1f;

    void Start() { velocity += transform.rotation * localForce; }

    public float GetUpwardsCompensation(Vector2 start, Vector2 end)
    {
        float speed = Mathf.Max(1f, velocity != Vector3.zero ? velocity.magnitude : localForce.magnitude);
        float t = Vector2.Distance(start, end) / speed;
        return 0.5f * gravity * t * t;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update()
    {
        float dt = TimeHandler.deltaTime * simulationSpeed * multiplier;
        velocity += Vector3.down * gravity * dt;
        transform.position += velocity * dt;
        if (velocity != Vector3.zero) transform.rotation = Quaternion.LookRotation(velocity, Vector3.forward);
    }
}

// Finds what the bullet passed through since the last frame: a player's body, a map piece or (without a map) the floor.
public class RayCastTrail : MonoBehaviour
{
    public LayerMask mask = Physics2D.DefaultRaycastLayers;
    public LayerMask ignoreWallsMask;
    public int teamID = -1;
    internal Vector3 lastPos;
    internal float timeAtSpawn;
    GameObject ignored;
    float ignoredUntil;
    static readonly RaycastHit2D[] found = new RaycastHit2D[32];

    public void IgnoreRigFor(Rigidbody2D rig, float time) { ignored = rig.gameObject; ignoredUntil = Time.time + time; }
    public void WasBlocked() { timeAtSpawn = Time.time; }

    void Awake() { lastPos = transform.position; timeAtSpawn = Time.time; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update()
    {
        Vector2 a = lastPos, b = transform.position;
        lastPos = transform.position;
        var hit = GetComponent<ProjectileHit>();
        if (Time.time - timeAtSpawn >= 0.1f) hit.RemoveOwnPlayerFromPlayersHit();
        var solids = Map.Solids();
        var wall = solids != null && b != a ? Wall(a, b, solids) : default;
        foreach (var p in PlayerManager.instance.players)
        {
            if (p == null || p.data == null || p.data.dead || hit.playersHit.Contains(p.data.healthHandler)) continue;
            if (p.gameObject == ignored && Time.time < ignoredUntil) continue;
            Vector2 c = p.transform.position, ab = b - a;
            float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(c - a, ab) / ab.sqrMagnitude) : 0f;
            Vector2 q = a + ab * t;
            if (Vector2.Distance(q, c) > 0.5f * p.transform.localScale.x || (wall && t * ab.magnitude > wall.distance)) continue;
            hit.Hit(new HitInfo { point = q, normal = (q - c).normalized, transform = p.transform });
            return;
        }
        if (wall)
        {
            transform.position = wall.point;
            hit.Hit(new HitInfo { point = wall.point, normal = wall.normal, collider = wall.collider, transform = wall.transform });
        }
        else if (solids == null && b.y <= PlayerCollision.Floor && a.y > PlayerCollision.Floor)
        {
            float t = (a.y - PlayerCollision.Floor) / (a.y - b.y);
            transform.position = Vector2.Lerp(a, b, t);
            hit.Hit(new HitInfo { point = transform.position, normal = Vector2.up });
        }
        else if (b.y < PlayerCollision.Floor - 50f || Mathf.Abs(b.x) > 500f) Destroy(gameObject);
    }

    // The first of the map's solid colliders on the way from a to b.
    RaycastHit2D Wall(Vector2 a, Vector2 b, Collider2D[] solids)
    {
        int n = Physics2D.RaycastNonAlloc(a, b - a, found, (b - a).magnitude, mask);
        for (int i = 0; i < n; i++) if (Array.IndexOf(solids, found[i].collider) >= 0) return found[i];
        return default;
    }
}

public class RayHitReflect : MonoBehaviour
{
    public int reflects;
    public float dmgM = 1f;
    public float timeOfBounce = -1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public HasToReturn DoHitEffect(HitInfo hit)
    {
        if (reflects <= 0) return HasToReturn.canContinue;
        reflects--;
        timeOfBounce = Time.time;
        var move = GetComponent<MoveTransform>();
        move.velocity = Vector2.Reflect(move.velocity, hit.normal);
        transform.position = hit.point + hit.normal * 0.05f;
        GetComponent<RayCastTrail>().lastPos = transform.position;
        GetComponent<ProjectileHit>().damage *= dmgM;
        return HasToReturn.hasToReturn;
    }
}

public class Homing : MonoBehaviour
{
    // Nothing in the mod adds a homing part; its Update is a patch target only.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update() { }
}
