// Stand-in for ROUNDS (host game): the gun, its ammo and the weapon handler that fires it.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class Gun : MonoBehaviour
{
    public Player player;
    public Holdable holdable;
    public Transform shootPosition;
    public float damage = 1f;
    public float bulletDamageMultiplier = 1f;
    public float attackSpeedMultiplier = 1f;
    public float projectileSpeed = 1f;
    public float attackSpeed = 0.3f;
    public float reloadTime = 1f;
    public float reloadTimeAdd;
    public float gravity = 1f;
    public float knockback = 1f;
    public float spread;
    public float size;
    public float drag;
    public float dmgMOnBounce = 1f;
    public float speedMOnBounce = 1f;
    public float timeBetweenBullets;
    public float projectielSimulatonSpeed = 1f;
    public int ammo;
    public int reflects;
    public int bursts;
    public int numberOfProjectiles = 1;
    public bool dontAllowAutoFire;
    public bool isReloading;
    public float sinceAttack = 10f;
    public Color projectileColor = Color.black;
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
        if (!forceAttack && (sinceAttack < usedCooldown || isReloading)) return false;
        sinceAttack = 0f;
        FireBurst(charge, damageM, useAmmo);
        for (int b = 1; b < bursts; b++) StartCoroutine(LaterBurst(b * timeBetweenBullets, charge, damageM));
        return true;
    }

    IEnumerator LaterBurst(float delay, float charge, float damageM)
    {
        yield return new WaitForSeconds(delay);
        FireBurst(charge, damageM, false);
    }

    void FireBurst(float charge, float damageM, bool useAmmo)
    {
        int n = Mathf.Max(1, numberOfProjectiles);
        for (int i = 0; i < n; i++)
        {
            var bullet = PhotonNetwork.Instantiate("Bullet_Base", shootPosition.position, getShootRotation(i, n, charge));
            if (bullet.GetComponent<ProjectileHit>() == null) bullet.AddComponent<ProjectileHit>();
            if (bullet.GetComponent<MoveTransform>() == null) bullet.AddComponent<MoveTransform>();
            if (bullet.GetComponent<RayCastTrail>() == null) bullet.AddComponent<RayCastTrail>();
            if (bullet.GetComponent<RayHitReflect>() == null) bullet.AddComponent<RayHitReflect>();
            if (bullet.GetComponent<SpawnedAttack>() == null) bullet.AddComponent<SpawnedAttack>();
            if (bullet.GetComponent<RemoveAfterSeconds>() == null) bullet.AddComponent<RemoveAfterSeconds>();
            BulletInit(bullet, n, damageM, UnityEngine.Random.value, useAmmo && i == 0);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Quaternion getShootRotation(int bulletID, int numOfProj, float charge)
    {
        Vector3 dir = forceShootDir != Vector3.zero ? forceShootDir : player.data.aimDirection;
        if (dir == Vector3.zero) dir = Vector3.right;
        float a = numOfProj > 1 ? Mathf.Lerp(-1f, 1f, bulletID / (numOfProj - 1f)) * (5f + spread * 45f) : 0f;
        return Quaternion.AngleAxis(a, Vector3.forward) * Quaternion.LookRotation(dir.normalized, Vector3.forward);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BulletInit(GameObject bullet, int usedNumberOfProjectiles, float damageM, float randomSeed, bool useAmmo = true)
    {
        ShootPojectileAction?.Invoke(bullet);
        ApplyProjectileStats(bullet, usedNumberOfProjectiles, damageM, randomSeed);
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
        hit.projectileColor = projectileColor;
        var move = obj.GetComponent<MoveTransform>();
        move.localForce *= projectileSpeed;
        move.gravity *= gravity;
        move.drag = drag;
        move.multiplier = projectielSimulatonSpeed;
        obj.GetComponent<SpawnedAttack>().spawner = player;
        var trail = obj.GetComponent<RayCastTrail>();
        if (trail != null) trail.teamID = player.playerID;
        var reflect = obj.GetComponent<RayHitReflect>();
        if (reflect != null) { reflect.reflects = reflects; reflect.dmgM = dmgMOnBounce; reflect.speedM = speedMOnBounce; }
        obj.transform.localScale *= 1f + size;
    }
}

public class GunAmmo : MonoBehaviour
{
    public int maxAmmo = 3;
    public float reloadTime = 1.5f;
    public float reloadTimeMultiplier = 1f;
    public float reloadTimeAdd;
    public GameObject populate;
    public GameObject reloadAnim;
    internal Gun gun;
    public int currentAmmo = -1;
    float reloadCounter;

    void Start() { if (gun == null) gun = GetComponentInParent<Gun>(); if (currentAmmo < 0) currentAmmo = maxAmmo; }

    public float ReloadTime() => Mathf.Max(0f, (reloadTime + reloadTimeAdd) * reloadTimeMultiplier);

    public void Shoot(GameObject projectile)
    {
        currentAmmo--;
        if (currentAmmo > 0) return;
        gun.isReloading = true;
        reloadCounter = ReloadTime();
        gun.player.data.stats.OutOfAmmpAction?.Invoke(currentAmmo);
    }

    void Update()
    {
        if (!gun.isReloading) return;
        reloadCounter -= TimeHandler.deltaTime;
        if (reloadCounter <= 0f) ReloadAmmo();
    }

    public void ReloadAmmo(bool playSound = true)
    {
        currentAmmo = maxAmmo;
        gun.isReloading = false;
        gun.player.data.stats.OnReloadDoneAction?.Invoke(currentAmmo);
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
        if (data.input.shootWasPressed || (data.input.shootIsPressed && !gun.dontAllowAutoFire)) Attack();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Attack() { gun.Attack(0f); }
}
