// Stand-in for ROUNDS (host game): cards, their stats, the card pool and the pick path.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnboundLib.Cards;
using UnityEngine;

public enum PickerType { Team, Player }

public class CardInfo : MonoBehaviour
{
    public enum Rarity { Common, Uncommon, Rare }
    public string cardName = "";
    public string cardDestription = "";
    public CardInfoStat[] cardStats = new CardInfoStat[0];
    public Rarity rarity;
    public CardThemeColor.CardThemeColorType colorTheme;
    public GameObject cardArt;
    public bool allowMultiple = true;
}

[Serializable]
public class CardInfoStat
{
    public enum SimpleAmount { notAssigned }
    public bool positive;
    public string amount;
    public string stat;
    public SimpleAmount simepleAmount;
}

public class CardThemeColor
{
    public enum CardThemeColorType { DestructiveRed, FirepowerYellow, DefensiveBlue, TechWhite, EvilPurple, PoisonGreen, NatureBrown, ColdBlue, MagicPink }
}

// The pick: a card's Gun, CharacterStatModifiers and Block hold the changes it makes to its picker.
public class ApplyCardStats : MonoBehaviour
{
    public void Pick(int pickerID, bool forcePick = false, PickerType pickerType = PickerType.Team)
    {
        var pm = PlayerManager.instance;
        var who = pickerType == PickerType.Team ? pm.GetPlayersInTeam(pickerID) : new[] { pm.GetPlayerWithID(pickerID) };
        foreach (var p in who) if (p != null) ApplyStats(p);
    }

    void ApplyStats(Player player)
    {
        var data = player.data;
        var gun = data.weaponHandler.gun;
        var ammo = gun.GetComponentInChildren<GunAmmo>();
        var g = GetComponent<Gun>();
        if (g != null)
        {
            // In this stub only these gun and character fields carry over; ROUNDS' ApplyCardStats
            // also applies block, gravity and many other stat changes, so a card relying on those
            // does nothing here.
            gun.damage *= g.damage; gun.projectileSpeed *= g.projectileSpeed; gun.attackSpeed *= g.attackSpeed;
            gun.reloadTime *= g.reloadTime; gun.knockback *= g.knockback; gun.gravity *= g.gravity;
            gun.dmgMOnBounce *= g.dmgMOnBounce; gun.reflects += g.reflects;
            ammo.maxAmmo = Mathf.Max(1, ammo.maxAmmo + g.ammo); ammo.currentAmmo = ammo.maxAmmo;
        }
        var s = GetComponent<CharacterStatModifiers>();
        if (s != null)
        {
            var st = data.stats;
            data.maxHealth *= s.health; data.health = data.maxHealth;
            st.movementSpeed *= s.movementSpeed;
            st.lifeSteal += s.lifeSteal; st.numberOfJumps += s.numberOfJumps; data.jumps += s.numberOfJumps;
        }
        data.currentCards.Add(GetComponent<CardInfo>());
        GetComponent<CustomCard>()?.OnAddCard(player, gun, ammo, data, data.healthHandler, player.GetComponent<Gravity>(), data.block, data.stats);
    }
}

// The card pool and the offers drawn from it.
public class CardChoice : MonoBehaviour
{
    static CardChoice inst;
    public static CardChoice instance
    {
        get { if (inst == null) { inst = new GameObject("CardChoice").AddComponent<CardChoice>(); DontDestroyOnLoad(inst.gameObject); } return inst; }
    }
    public CardInfo[] cards = new CardInfo[0];
    public int pickrID = -1;
    PickerType pickerType;

    // Starts a pick for a player or a team: draws the offered cards, as many as asked.
    public List<GameObject> StartPick(int picksToSet, int pickerIDToSet, PickerType pType = PickerType.Player)
    {
        pickrID = pickerIDToSet; pickerType = pType;
        var offers = new List<GameObject>();
        for (int i = 0; i < picksToSet; i++) { var c = GetRanomCard(); if (c != null) offers.Add(c); }
        return offers;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    GameObject GetRanomCard()
    {
        var pool = cards.Where(c => c != null).ToArray();
        if (pool.Length == 0) return null;
        float total = pool.Sum(c => Weight(c.rarity)), r = UnityEngine.Random.value * total;
        foreach (var c in pool) { r -= Weight(c.rarity); if (r <= 0f) return c.gameObject; }
        return pool[pool.Length - 1].gameObject;
    }

    static float Weight(CardInfo.Rarity r) => r == CardInfo.Rarity.Common ? 1f : r == CardInfo.Rarity.Uncommon ? 0.4f : 0.1f;
}
