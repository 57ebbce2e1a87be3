// Stand-in for ROUNDS (host game): the gun, its ammo and the weapon handler that fires it.
using System;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public class Gun : MonoBehaviour
{
    public Player player;
    public Transform shootPosition;
    public float damage = 1f;
    public float bulletDamageMultiplier = 1f;
    public float attackSpeedMultiplier = 1f;
    public float projectileSpeed = 1f;
    public float attackSpeed = 0.3f;
    public float reloadTime = 1f;
    public float gravity = 1f;
    public float knockback = 1f;
    public float dmgMOnBounce = 1f;
    public float timeBetweenBullets;
    public int ammo;
    public int reflects;
    public int bursts;
    public bool isReloading;
    public float sinceAttack = 10f;
    public Action<GameObject> ShootPojectileAction;
    Vector3 forceShootDir;

    public float usedCooldown
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => attackSpeed / attackSpeedMultiplier;
    }

    void Update() { sinceAttack += TimeHandler.deltaTime; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Attack(float charge, bool forceAttack = false, float damageM = 1f, float recoilMultiplier = 1f, bool useAmmo = true)
    {
        // recoilMultiplier is never read in this stub, so firing gives no recoil.
        if (!forceAttack && (sinceAttack < usedCooldown || isReloading)) return false;
        sinceAttack = 0f;
        FireBurst(charge, damageM, useAmmo);
        return true;
    }

    void FireBurst(float charge, float damageM, bool useAmmo)
    {
        // One bullet per attack here: bursts, timeBetweenBullets and the projectile count go
        // unused, and getShootRotation ignores its bullet index, count and charge, so shots have
        // no spread, unlike the game's gun.
        var bullet = PhotonNetwork.Instantiate("Bullet_Base", shootPosition.position, getShootRotation(0, 1, charge));
        foreach (var t in new[] { typeof(ProjectileHit), typeof(MoveTransform), typeof(RayCastTrail), typeof(RayHitReflect), typeof(SpawnedAttack), typeof(RemoveAfterSeconds) })
            if (bullet.GetComponent(t) == null) bullet.AddComponent(t);
        BulletInit(bullet, 1, damageM, UnityEngine.Random.value, useAmmo);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Quaternion getShootRotation(int bulletID, int numOfProj, float charge)
    {
        var input = player.data.input;
        Vector3 dir = forceShootDir != Vector3.zero ? forceShootDir : input.aimDirection != Vector3.zero ? input.aimDirection : input.lastAimDirection;
        return Quaternion.LookRotation(dir == Vector3.zero ? Vector3.right : dir.normalized, Vector3.forward);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BulletInit(GameObject bullet, int usedNumberOfProjectiles, float damageM, float randomSeed, bool useAmmo = true)
    {
        ApplyProjectileStats(bullet, usedNumberOfProjectiles, damageM, randomSeed);
        ShootPojectileAction?.Invoke(bullet);
        if (useAmmo) GetComponentInChildren<GunAmmo>()?.Shoot(bullet);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyProjectileStats(GameObject obj, int numOfProj = 1, float damageM = 1f, float randomSeed = 0f)
    {
        var hit = obj.GetComponent<ProjectileHit>();
        hit.ownPlayer = player;
        hit.ownWeapon = gameObject;
        hit.damage *= damage * bulletDamageMultiplier * damageM;
        hit.AddPlayerToHeld(player.data.healthHandler);
        hit.force *= knockback;
        var move = obj.GetComponent<MoveTransform>();
        move.localForce *= projectileSpeed;
        move.gravity *= gravity;
        obj.GetComponent<SpawnedAttack>().spawner = player;
        var trail = obj.GetComponent<RayCastTrail>();
        if (trail != null) trail.teamID = player.playerID;
        var reflect = obj.GetComponent<RayHitReflect>();
        if (reflect != null) { reflect.reflects = reflects; reflect.dmgM = dmgMOnBounce; }
    }
}

public class GunAmmo : MonoBehaviour
{
    public int maxAmmo = 3;
    public float reloadTime = 1.5f;
    public GameObject populate;
    public GameObject reloadAnim;
    internal Gun gun;
    internal Image reloadRing;
    public int currentAmmo = -1;
    float reloadCounter;

    void Start()
    {
        if (currentAmmo < 0) currentAmmo = maxAmmo;
        var canvas = new GameObject("AmmoCanvas");
        canvas.transform.SetParent(transform, false);
        canvas.AddComponent<Canvas>();
        populate = new GameObject("Populate");
        populate.transform.SetParent(canvas.transform, false);
        reloadAnim = new GameObject("ReloadRing");
        reloadAnim.transform.SetParent(canvas.transform, false);
        reloadRing = reloadAnim.AddComponent<Image>();
    }

    public float ReloadTime() => Mathf.Max(0f, reloadTime * gun.reloadTime);

    public void Shoot(GameObject projectile)
    {
        currentAmmo--;
        if (currentAmmo > 0) return;
        gun.isReloading = true;
        reloadCounter = ReloadTime();
    }

    void Update()
    {
        if (!gun.isReloading) return;
        reloadCounter -= TimeHandler.deltaTime;
        if (reloadRing != null) reloadRing.fillAmount = 1f - reloadCounter / Mathf.Max(0.01f, ReloadTime());
        if (reloadCounter <= 0f) ReloadAmmo();
    }

    public void ReloadAmmo(bool playSound = true)
    {
        currentAmmo = maxAmmo;
        gun.isReloading = false;
    }
}

public class WeaponHandler : MonoBehaviour
{
    public Gun gun;
    CharacterData data;

    void Awake() { data = GetComponent<CharacterData>(); }

    void Update()
    {
        if (!data.isPlaying || data.dead || data.isStunned || gun == null) return;
        if (data.input.shootWasPressed || data.input.shootIsPressed) Attack();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Attack() { gun.Attack(0f); }
}
