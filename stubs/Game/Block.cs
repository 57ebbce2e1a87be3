// Stand-in for ROUNDS (host game): the shield block and its trigger kinds.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Block : MonoBehaviour
{
    public float cooldown = 4f;
    public float cdMultiplier = 1f;
    public float cdAdd;
    public float forceToAdd;
    public float forceToAddUp;
    public float healing;
    public int additionalBlocks;
    public float timeBetweenBlocks = 0.2f;
    public float sinceBlock = 10f;
    public float counter = 1000f;
    public bool delayOtherActions;
    public Action<BlockTrigger.BlockTriggerType> BlockAction;
    public Action<BlockTrigger.BlockTriggerType> BlockActionEarly;
    public Action<GameObject, Vector3, Vector3> BlockProjectileAction;
    public Action FirstBlockActionThatDelaysOthers;
    public Action SuperFirstBlockAction;
    CharacterData data;

    void Awake() { data = GetComponent<CharacterData>(); }

    void Update()
    {
        if (data == null) return;
        sinceBlock += TimeHandler.deltaTime;
        counter += TimeHandler.deltaTime;
        if (data.input.shieldWasPressed && data.isPlaying && !data.dead) TryBlock();
    }

    public float Cooldown() => (cooldown + cdAdd) * cdMultiplier;
    public bool IsOnCD() => counter < Cooldown();
    public bool IsBlocking() => sinceBlock < 0.3f;
    public void ResetCD(bool soundPlay) { counter = Cooldown() + 1f; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryBlock()
    {
        if (IsOnCD() || data.dead || data.isStunned) return;
        RPCA_DoBlock(true);
    }

    public void CallDoBlock(bool firstBlock, bool dontSetCooldown = false, BlockTrigger.BlockTriggerType triggerType = BlockTrigger.BlockTriggerType.Default, Vector3 useBlockPos = default, bool onlyBlockEffects = false)
        => RPCA_DoBlock(firstBlock, dontSetCooldown, triggerType, useBlockPos, onlyBlockEffects);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_DoBlock(bool firstBlock, bool dontSetCooldown = false, BlockTrigger.BlockTriggerType triggerType = BlockTrigger.BlockTriggerType.Default, Vector3 useBlockPos = default, bool onlyBlockEffects = false)
    {
        if (!onlyBlockEffects) sinceBlock = 0f;
        if (firstBlock)
        {
            SuperFirstBlockAction?.Invoke();
            FirstBlockActionThatDelaysOthers?.Invoke();
            if (!dontSetCooldown) counter = 0f;
            if (healing > 0f) data.healthHandler.Heal(healing);
            if (forceToAdd != 0f || forceToAddUp != 0f)
                data.playerVel.AddForce((Vector2)data.aimDirection * forceToAdd + Vector2.up * forceToAddUp, ForceMode2D.Impulse);
            for (int i = 0; i < additionalBlocks; i++) StartCoroutine(Again((i + 1) * timeBetweenBlocks, triggerType));
        }
        BlockActionEarly?.Invoke(triggerType);
        BlockAction?.Invoke(triggerType);
    }

    IEnumerator Again(float delay, BlockTrigger.BlockTriggerType triggerType)
    {
        yield return new WaitForSeconds(delay);
        RPCA_DoBlock(false, true, triggerType);
    }

    public void blockedProjectile(GameObject projectile, Vector3 forward, Vector3 hitPos)
    {
        BlockProjectileAction?.Invoke(projectile, forward, hitPos);
    }
}

public class BlockTrigger : MonoBehaviour
{
    public enum BlockTriggerType { Default, None, Empower, ShieldCharge, Echo }
}
