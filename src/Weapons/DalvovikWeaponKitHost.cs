using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace StandverseCards.Weapons
{
    /// <summary>Per-player host that draws the top claim on the current gun, and hides the vanilla ammo canvas and the gun model while claims ask for it.</summary>
    internal sealed class DalvovikWeaponKitHost : MonoBehaviour
    {
        private CharacterData data;
        private Gun gun;
        private GunAmmo ammo;
        private Canvas vanilla;
        private bool vanillaHidden;
        private bool modelHidden;
        private WeaponKitHud hud;
        private bool warned;

        // ---------- kit API (primitives and Unity types only, resolved by NAME) ----------
        public int DalvovikKitVersion() => WeaponKit.Version;

        /// <summary>The name of the assembly this host comes from.</summary>
        public string DalvovikKitMod() => WeaponKit.ModName;

        private static readonly HarmonyLib.AccessTools.FieldRef<GunAmmo, int> CurrentAmmo = Ref<GunAmmo, int>("currentAmmo");
        private static readonly HarmonyLib.AccessTools.FieldRef<GunAmmo, Image> ReloadRing = Ref<GunAmmo, Image>("reloadRing");
        private readonly List<Renderer> hiddenRenderers = new List<Renderer>();
        private readonly List<Behaviour> hiddenShadows = new List<Behaviour>();
        /// <summary>Register or replace one visual claim (a key owns at most one). The top visible claim (priority, then newest) is drawn.</summary>
        public bool DalvovikClaim(string key, float[] state, UnityEngine.Object owner)
        {
            // Slot 16 is read on every Tick, so shorter arrays are refused.
            if (key == null || state == null || state.Length <= WeaponKitState.HideModel) return false;
            DalvovikRelease(key);
            claims.Add(new ClaimEntry { Key = key, S = state, Owner = owner, HasOwner = (object)owner != null });
            // Re-enables a host that Tick disabled when its last claim went away.
            enabled = true;
            return true;
        }

        /// <summary>Drop this key's claim; with no claims left the gun is unbound.</summary>
        public void DalvovikRelease(string key)
        {
            for (int i = claims.Count - 1; i >= 0; i--) if (claims[i].Key == key) claims.RemoveAt(i);
            if (claims.Count == 0) Unbind();
        }

        /// <summary>Claims alive for this player.</summary>
        public int DalvovikClaimCount() { Prune(); return claims.Count; }

        private void Awake()
        {
            data = GetComponent<CharacterData>();
        }

        /// <summary>Hides the drawn display while the host is disabled.</summary>
        private void OnDisable()
        {
            if (hud != null) hud.Hide();
        }

        private void OnDestroy()
        {
            Unbind();
        }

        private void LateUpdate()
        {
            try { Tick(); }
            catch (Exception e)
            {
                if (warned) return;
                warned = true;
                WeaponKit.Log.LogWarning("[WEAPON KIT] display failed (further errors hidden): " + e);
            }
        }

        private void Tick()
        {
            Prune();
            if (claims.Count == 0) { Unbind(); enabled = false; return; }

            // follow the player's current gun
            Gun g = data != null && data.weaponHandler != null ? data.weaponHandler.gun : null;
            // Bind unbinds first, so a gun change destroys the display and restores the old gun
            // before the new one is found.
            if (g != gun) Bind(g);
            if (gun == null) return;

            // any claim can hide the vanilla UI or the model; the top visible claim is drawn
            bool hide = false;
            bool hideModel = false;
            ClaimEntry top = null;
            foreach (var c in claims)
            {
                var cs = c.S;
                if (cs[WeaponKitState.HideAmmo] > 0.5f) hide = true;
                if (cs[WeaponKitState.HideModel] > 0.5f) hideModel = true;
                // Claims in mode None or hidden are not drawn, but they still take part in hiding
                // the vanilla UI and the model above.
                if (cs[WeaponKitState.Mode] < 0.5f || cs[WeaponKitState.Shown] < 0.5f) continue;
                // With >=, a later claim of equal priority wins, so the newest one is drawn.
                if (top == null || cs[WeaponKitState.Priority] >= top.S[WeaponKitState.Priority]) top = c;
            }
            SetVanillaHidden(hide);
            SetModelHidden(hideModel);
            // Source 1 (VanillaAmmo) overwrites slots 3-5, and slot 2 in Bar mode, every frame.
            if (top != null && top.S[WeaponKitState.Source] > 0.5f) MirrorAmmo(top.S);

            // build the display lazily
            if (hud == null && top != null)
            {
                hud = new WeaponKitHud(gun, ammo, vanilla);
                var drawn = GetComponent<Player>();
                WeaponKit.Once("draw:" + top.Key, "[WEAPON KIT] " + WeaponKit.ModName + " draws the display of '" + top.Key + "' for player "
                    + $"{(drawn != null ? drawn.playerID : -1)} (mode {top.S[WeaponKitState.Mode]}; vanilla ammo UI {(vanilla != null ? "found and hidden" : "NOT found")}).");
            }
            // Unscaled time keeps the display animating whatever Time.timeScale is set to.
            if (hud != null) hud.Draw(top != null ? top.S : null, Time.unscaledDeltaTime);
        }

        // claims expire when their owner object is destroyed
        private void Prune()
        {
            for (int i = claims.Count - 1; i >= 0; i--)
            {
                var c = claims[i];
                if (c.HasOwner && c.Owner == null) claims.RemoveAt(i);
            }
        }

        // copy the vanilla ammo count and reload progress into the claim's state
        private void MirrorAmmo(float[] s)
        {
            if (ammo == null) return;
            int full = Mathf.Max(0, ammo.maxAmmo);
            // If the field can't be read, the gun shows as full.
            int cur = CurrentAmmo != null ? CurrentAmmo(ammo) : full;
            bool reloading = gun.isReloading;
            s[WeaponKitState.Total] = full; s[WeaponKitState.Lit] = reloading ? 0 : Mathf.Clamp(cur, 0, full);
            var ring = ReloadRing != null ? ReloadRing(ammo) : null;
            s[WeaponKitState.Ring] = reloading && ring != null ? Mathf.Clamp01(ring.fillAmount) : 0f;
            // For example, 3 of 6 rounds gives a fill of 0.5. A max of 0 gives a fill of 0.
            if (s[WeaponKitState.Mode] == WeaponKit.Bar) s[WeaponKitState.Fill] = full > 0 ? s[WeaponKitState.Lit] / full : 0f;
        }

        private void Bind(Gun g)
        {
            Unbind();
            gun = g;
            if (gun == null) return;
            ammo = gun.GetComponentInChildren<GunAmmo>(true);
            vanilla = ammo != null ? ammo.GetComponentInChildren<Canvas>(true) : null;
        }

        private void Unbind()
        {
            SetVanillaHidden(false);
            SetModelHidden(false);
            if (hud != null) hud.Destroy();
            hud = null;
            gun = null;
            ammo = null;
            vanilla = null;
        }

        /// <summary>Disable the vanilla ammo canvas while a claim asks for it, and re-enable it only if this host disabled it.</summary>
        private void SetVanillaHidden(bool hide)
        {
            if (vanilla == null) { vanillaHidden = false; return; }
            if (hide)
            {
                // Only a canvas this host disabled is marked, so a canvas disabled elsewhere is
                // never turned back on.
                if (vanilla.enabled) { vanilla.enabled = false; vanillaHidden = true; }
            }
            else if (vanillaHidden)
            {
                vanilla.enabled = true;
                vanillaHidden = false;
            }
        }

        /// <summary>Hide (or restore) the renderers and SFPolygon shadows under the Handle and Barrel children of the gun's Spring. Keeps its own restore list, so it only re-enables what it hid.</summary>
        private void SetModelHidden(bool hide)
        {
            // Without this guard, hiding twice would add renderers that are already off to the
            // restore list.
            if (hide == modelHidden) return;
            modelHidden = hide;
            if (!hide)
            {
                foreach (var r in hiddenRenderers) if (r != null) r.enabled = true;
                foreach (var b in hiddenShadows) if (b != null) b.enabled = true;
                hiddenRenderers.Clear(); hiddenShadows.Clear(); return;
            }
            var spring = gun != null ? gun.transform.Find("Spring") : null;
            if (spring == null) return;
            foreach (var part in new[] { "Handle", "Barrel" })
            {
                var t = spring.Find(part);
                if (t == null) continue;
                foreach (var r in t.GetComponentsInChildren<Renderer>(true)) if (r.enabled) { r.enabled = false; hiddenRenderers.Add(r); }
                foreach (var s in t.GetComponentsInChildren<SFPolygon>(true)) if (s.enabled) { s.enabled = false; hiddenShadows.Add(s); }
            }
        }

        private static HarmonyLib.AccessTools.FieldRef<TO, TF> Ref<TO, TF>(string field) where TO : class
        {
            // A missing field yields null, and MirrorAmmo then falls back to a full count and no
            // reload ring.
            try { return HarmonyLib.AccessTools.FieldRefAccess<TO, TF>(field); }
            catch { return null; }
        }

        private sealed class ClaimEntry { public string Key; public float[] S; public UnityEngine.Object Owner; public bool HasOwner; }
        private readonly List<ClaimEntry> claims = new List<ClaimEntry>();
    }
}
