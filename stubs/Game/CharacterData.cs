// Stand-in for ROUNDS (host game): a player's state, stats, health, silence and stun.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using InControl;
using Photon.Pun;
using UnityEngine;

public class CharacterData : MonoBehaviour
{
    public Player player;
    public PhotonView view;
    public HealthHandler healthHandler;
    public WeaponHandler weaponHandler;
    public Block block;
    public CharacterStatModifiers stats;
    public GeneralInput input;
    public PlayerVelocity playerVel;
    public PlayerJump jump;
    public SilenceHandler silenceHandler;
    public StunHandler stunHandler;
    public PlayerActions playerActions;
    public Collider2D mainCol;
    public Transform hand;
    public List<CardInfo> currentCards = new List<CardInfo>();
    public float health = 100f;
    public float maxHealth = 100f;
    public bool dead;
    public bool isPlaying;
    public bool isStunned;
    public bool isSilenced;
    public bool isGrounded;
    public bool isWallGrab;
    public Vector2 wallNormal;
    public float sinceGrounded;
    public float sinceJump = 1f;
    public float sinceWallGrab;
    public float stunTime;
    public float silenceTime;
    public int jumps = 1;
    public int currentJumps = 1;
    public Vector3 aimDirection = Vector3.right;
    public Player lastSourceOfDamage;

    void Update()
    {
        float dt = TimeHandler.deltaTime;
        sinceGrounded += dt; sinceJump += dt; sinceWallGrab += dt;
    }

    void LateUpdate() { if (input != null) aimDirection = input.lastAimDirection; }
}

public class CharacterStatModifiers : MonoBehaviour
{
    public float health = 1f;
    public float movementSpeed = 1f;
    public float sizeMultiplier = 1f;
    public float lifeSteal;
    public int numberOfJumps;
    public float slow;
    public float slowSlow;
    public float fastSlow;
    public Action<Vector2, bool> WasDealtDamageAction;
    CharacterData data;

    void Awake() { data = GetComponent<CharacterData>(); }

    void Update()
    {
        slow = Mathf.MoveTowards(slow, 0f, TimeHandler.deltaTime * (fastSlow > 0f ? 2f : 0.5f));
        if (slow <= 0f) fastSlow = 0f;
    }

    public void RPCA_AddSlow(float slowToAdd, bool isFastSlow = false)
    {
        slow = Mathf.Clamp(Mathf.Max(slow, slowToAdd), 0f, 1f);
        if (isFastSlow) fastSlow = slow; else slowSlow = slow;
    }

    public void DealtDamage(Vector2 damage, bool selfDamage, Player damagedPlayer = null)
    {
        if (lifeSteal != 0f && !selfDamage && data != null) data.healthHandler.Heal(damage.magnitude * lifeSteal);
    }

    public void WasDealtDamage(Vector2 damage, bool selfDamage) { WasDealtDamageAction?.Invoke(damage, selfDamage); }
}

public abstract class Damagable : MonoBehaviour
{
    public abstract void CallTakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true);
    public abstract void TakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false);
    public abstract void TakeDamage(Vector2 damage, Vector2 position, Color dmgColor, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false);
}

public class HealthHandler : Damagable
{
    public bool isRespawning;
    public float flyingFor;
    CharacterData data;

    void Awake() { data = GetComponent<CharacterData>(); }

    void Update() { flyingFor = Mathf.Max(0f, flyingFor - TimeHandler.deltaTime); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Heal(float healAmount)
    {
        if (healAmount <= 0f || data.dead) return;
        data.health = Mathf.Min(data.maxHealth, data.health + healAmount);
    }

    public override void CallTakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
        => TakeDamage(damage, position, damagingWeapon, damagingPlayer, lethal);

    public override void TakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false)
        => TakeDamage(damage, position, Color.white, damagingWeapon, damagingPlayer, lethal, ignoreBlock);

    public override void TakeDamage(Vector2 damage, Vector2 position, Color dmgColor, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false)
        => DoDamage(damage, position, dmgColor, damagingWeapon, damagingPlayer, false, lethal, ignoreBlock);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoDamage(Vector2 damage, Vector2 position, Color blinkColor, GameObject damagingWeapon = null, Player damagingPlayer = null, bool healthRemoval = false, bool lethal = true, bool ignoreBlock = false)
    {
        if (damage == Vector2.zero || data.dead || !data.isPlaying) return;
        if (!ignoreBlock && data.block != null && data.block.IsBlocking()) return;
        bool self = damagingPlayer != null && damagingPlayer == data.player;
        if (damagingPlayer != null) { data.lastSourceOfDamage = damagingPlayer; damagingPlayer.data.stats.DealtDamage(damage, self, data.player); }
        data.stats.WasDealtDamage(damage, self);
        data.health -= damage.magnitude;
        if (data.health <= 0f)
        {
            if (!lethal) data.health = 1f;
            else RPCA_Die(damage);
        }
    }

    public void TakeDamageOverTime(Vector2 damage, Vector2 position, float time, float interval, Color color, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
        => StartCoroutine(OverTime(damage, position, time, Mathf.Max(0.01f, interval), color, damagingWeapon, damagingPlayer, lethal));

    IEnumerator OverTime(Vector2 damage, Vector2 position, float time, float interval, Color color, GameObject weapon, Player from, bool lethal)
    {
        int ticks = Mathf.Max(1, Mathf.RoundToInt(time / interval));
        for (int i = 0; i < ticks && !data.dead; i++)
        {
            yield return new WaitForSeconds(interval);
            DoDamage(damage / ticks, position, color, weapon, from, true, lethal, true);
        }
    }

    public void CallTakeForce(Vector2 force, ForceMode2D forceMode = ForceMode2D.Impulse, bool forceIgnoreMass = false, bool ignoreBlock = false, float setFlying = 0f)
        => TakeForce(force, forceMode, forceIgnoreMass, ignoreBlock, setFlying);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeForce(Vector2 force, ForceMode2D forceMode = ForceMode2D.Impulse, bool forceIgnoreMass = false, bool ignoreBlock = false, float setFlying = 0f)
    {
        if (!ignoreBlock && data.block != null && data.block.IsBlocking()) return;
        flyingFor = Mathf.Max(flyingFor, setFlying);
        data.playerVel.AddForce(forceIgnoreMass ? force * data.playerVel.mass : force, forceMode);
    }

    /// <summary>
    /// In this stub dying only sets dead and zeroes health; in ROUNDS the death also plays its
    /// effect and takes the player out of the round.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_Die(Vector2 deathDirection)
    {
        if (data.dead) return;
        data.dead = true;
        data.health = 0f;
    }
}

public class SilenceHandler : MonoBehaviour
{
    CharacterData data;
    void Awake() { data = GetComponent<CharacterData>(); }
    public void RPCA_AddSilence(float f) { data.silenceTime = Mathf.Max(data.silenceTime, f); data.isSilenced = data.silenceTime > 0f; }
    public void StopSilence() { data.silenceTime = 0f; data.isSilenced = false; }
    void Update() { if (data.silenceTime > 0f) { data.silenceTime -= TimeHandler.deltaTime; if (data.silenceTime <= 0f) StopSilence(); } }
}

public class StunHandler : MonoBehaviour
{
    CharacterData data;
    void Awake() { data = GetComponent<CharacterData>(); }
    public void AddStun(float f) { data.stunTime = Mathf.Max(data.stunTime, f); data.isStunned = data.stunTime > 0f; }
    public void StopStun() { data.stunTime = 0f; data.isStunned = false; }
    void Update() { if (data.stunTime > 0f) { data.stunTime -= TimeHandler.deltaTime; if (data.stunTime <= 0f) StopStun(); } }
}

public class PlayerActions : PlayerActionSet
{
    public PlayerAction Block;
}
