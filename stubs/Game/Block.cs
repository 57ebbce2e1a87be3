// Stand-in for ROUNDS (host game): the shield block and its trigger kinds.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Block : MonoBehaviour
{
    public float cooldown = 4f;
    public float sinceBlock = 10f;
    public float counter = 1000f;
    public Action<BlockTrigger.BlockTriggerType> BlockAction;
    CharacterData data;

    void Awake() { data = GetComponent<CharacterData>(); }

    void Update()
    {
        if (data == null) return;
        sinceBlock += TimeHandler.deltaTime;
        counter += TimeHandler.deltaTime;
        if (data.input.shieldWasPressed && data.isPlaying && !data.dead) TryBlock();
    }

    /// <summary>
    /// This stub returns the field alone; in ROUNDS the cooldown also takes in the block's
    /// cdMultiplier and cdAdd.
    /// </summary>
    public float Cooldown() => cooldown;
    public bool IsOnCD() => counter < Cooldown();
    public bool IsBlocking() => sinceBlock < 0.3f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryBlock()
    {
        if (IsOnCD() || data.dead || data.isStunned) return;
        RPCA_DoBlock(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_DoBlock(bool firstBlock, bool dontSetCooldown = false, BlockTrigger.BlockTriggerType triggerType = BlockTrigger.BlockTriggerType.Default, Vector3 useBlockPos = default, bool onlyBlockEffects = false)
    {
        if (!onlyBlockEffects) sinceBlock = 0f;
        if (firstBlock && !dontSetCooldown) counter = 0f;
        BlockAction?.Invoke(triggerType);
    }
}

public class BlockTrigger : MonoBehaviour
{
    public enum BlockTriggerType { Default }
}
