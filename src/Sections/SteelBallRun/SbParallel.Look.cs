/*
 * Builds and animates a copy of a player's look as sprites under one Root. The constructor tries
 * to copy the player's body circle, particle skin and face through SbPwCopy. If the body circle
 * can't be copied, it builds a flat skin dot with a darker rim instead. Either way it adds a navy
 * outline, two legs and, when asked, a health bar. Owners call Draw each frame with position,
 * facing, step phase, alpha, flash and health share, and call Destroy when done.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Extensions;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cutscene;

namespace StandverseCards.Sections.SteelBallRun
{
	/// <summary>
	/// The look every parallel player wears: the player's own body circle, particle skin
	/// and face copied where possible, a flat skin circle with a rim otherwise, a navy
	/// ring, legs and an optional health bar.
	/// </summary>
	internal sealed class SbPwBody
	{
		internal readonly Transform Root;
		/// <summary>
		/// Body radius in world units: the player's collider radius times BaseScale.
		/// </summary>
		internal readonly float Radius;
		internal readonly Color Skin, Rim;

		readonly SpriteRenderer body, rim, outline, legA, legB, hpBack, hpFill;
		/// <summary>
		/// True when the body circle was copied; decides between copied parts with the body's
		/// sorting and the flat fallback throughout.
		/// </summary>
		readonly bool real;
		/// <summary>
		/// Shared by all instances, so the look summary is logged only for the first body built.
		/// </summary>
		static bool loggedLook;
		readonly List<Renderer> skinParts = new List<Renderer>();
		readonly List<SpriteRenderer> face = new List<SpriteRenderer>();
		readonly List<Color> faceColors = new List<Color>();

		/// <summary>
		/// About 1.2446, which is 1.2 times 1.2 to the power 0.2.
		/// </summary>
		internal static readonly float BaseScale = 1.2f * Mathf.Pow(1.2f, 0.2f);

		internal SbPwBody(Player who, Transform parent, bool hpBar)
		{
			Root = new GameObject("SV_SbPwBody").transform;
			Root.SetParent(parent, false);
			CircleCollider2D circle = who != null ? who.GetComponent<CircleCollider2D>() : null;
			// Example: collider radius 0.5 gives 0.5 × 1.2446 ≈ 0.62; without a collider, 0.53
			// gives about 0.66.
			Radius = (circle != null ? circle.radius : 0.53f) * BaseScale;
			Skin = SkinOf(who, out Rim);
			// The copied parts come at the player's own scale; divide it out so the copy keeps BaseScale.
			float face = BaseScale / Mathf.Max(0.05f, who != null ? Mathf.Abs(who.transform.lossyScale.x) : 1f);
			int skinLayer = 0;
			// With a player scale of 1.5, the copy factor is 1.2446 / 1.5 ≈ 0.83; the scale is
			// floored at 0.05 before dividing.
			body = SbPwCopy.BodyCircle(who, Root, face, Skin);
			real = body != null;
			if (real) SbPwCopy.ParticleSkin(who, Root, face, skinParts, out skinLayer);
			// A dark navy ring keeps the copy readable over light stages.
			float footprint = real ? Mathf.Max(Radius * 2.32f, body.transform.localScale.x * SbPwCopy.SpriteWidth(body.sprite) * 1.12f) : Radius * 2.32f;
			// The ring's diameter is 2.32 radii, or 1.12 times the copied body sprite's width if
			// that is larger. With a copied body it shares the body's sorting layer; otherwise
			// order 12 puts it under the flat rim (13) and skin (14).
			outline = Fx.MakeSprite("SV_SbPwOutline", StandverseCards.Util.Visuals.DotSprite, SbColors.A(SbColors.Navy, 0.7f), real ? 0 : 12, Root);
			outline.transform.localScale = Vector3.one * footprint;
			if (real) outline.sortingLayerID = body.sortingLayerID;
			if (!real)
			{
				rim = Fx.MakeSprite("SV_SbPwRim", StandverseCards.Util.Visuals.DotSprite, Rim, 13, Root);
				rim.transform.localScale = Vector3.one * Radius * 2.12f;
				body = Fx.MakeSprite("SV_SbPwSkin", StandverseCards.Util.Visuals.DotSprite, Skin, 14, Root);
				body.transform.localScale = Vector3.one * Radius * 1.86f;
			}
			legA = MakeLeg("SV_SbPwLegA", skinLayer);
			legB = MakeLeg("SV_SbPwLegB", skinLayer);
			if (hpBar)
			{
				hpBack = Fx.MakeSprite("SV_SbPwHpBack", Fx.BeamSprite, new Color(0.08f, 0.08f, 0.10f, 0.75f), 15);
				hpFill = Fx.MakeSprite("SV_SbPwHpFill", Fx.BeamSprite, Skin, 16);
			}
			string how = SbPwCopy.Face(who, Root, face, this.face, faceColors);
			if (!loggedLook)
			{
				loggedLook = true;
				SbLog.Once("pw_face", $"Parallel look: copied {this.face.Count} face sprites ({how}), body circle {(real ? "copied" : "flat fallback")}, " +
					$"particle skin {skinParts.Count} renderer(s) (skin {ColorUtility.ToHtmlStringRGB(Skin)}, radius {Radius:0.00}).");
			}
		}

		SpriteRenderer MakeLeg(string name, int skinLayer)
		{
			// Flat-fallback legs use the rim colour and order 11, below the flat body parts; legs
			// on a copied body take the skin colour and the body's layer and order.
			SpriteRenderer leg = Fx.MakeSprite(name, Fx.BeamSprite, real ? Skin : Rim, 11);
			if (real)
			{
				leg.sortingLayerID = body.sortingLayerID;
				leg.sortingOrder = body.sortingOrder;
				// The skin renderer is masked; a leg under it is masked as well.
				if (skinParts.Count > 0) SbPwCopy.AddMask(leg.gameObject, Fx.BeamSprite, 0.20f, skinLayer);
			}
			return leg;
		}

		/// <summary>
		/// Defaults to grey skin and a dark rim. With a PlayerSkinBank entry, skin is its colour
		/// and the rim is its background darkened 35% toward black, both forced opaque. An
		/// exception is logged and whatever values were set by then are returned.
		/// </summary>
		internal static Color SkinOf(Player who, out Color rim)
		{
			Color skin = new Color(0.62f, 0.62f, 0.66f, 1f);
			rim = new Color(0.20f, 0.20f, 0.24f, 1f);
			try
			{
				if (who != null)
				{
					PlayerSkin colors = PlayerSkinBank.GetPlayerSkinColors(who.colorID());
					if (colors != null)
					{
						skin = colors.color;
						skin.a = 1f;
						rim = Color.Lerp(colors.backgroundColor, Color.black, 0.35f);
						rim.a = 1f;
					}
				}
			}
			catch (Exception e) { SbLog.Warn("pw_skin", "Skin colour: " + e.Message); }
			return skin;
		}

		internal void Draw(Vector2 at, float facing, float step, bool grounded, float alpha, float flash, float hp01)
		{
			// Grounded bodies bob 0.04 units at twice the step phase.
			float bob = grounded ? 0.04f * Mathf.Sin(step * 2f) : 0f;
			Root.position = new Vector3(at.x, at.y + bob, 0f);
			// Negative facing mirrors the whole Root horizontally.
			Root.localScale = new Vector3(facing < 0f ? -1f : 1f, 1f, 1f);
			// Flash whitens the skin by up to 60%.
			Color skin = Color.Lerp(Skin, Color.white, flash * 0.6f);
			body.color = SbColors.A(skin, alpha);
			if (rim != null) rim.color = SbColors.A(Rim, alpha);
			// The outline pulses between 80% and 100% of 0.55 × alpha.
			outline.color = SbColors.A(SbColors.Navy, 0.55f * alpha * (0.8f + 0.2f * Mathf.Sin(Cine.Now * 7f)));
			// Particle skin is hidden while faint (alpha 0.45 or less) or flashing (flash 0.35 or
			// more); face sprites instead keep their own alpha scaled by alpha.
			bool showFace = alpha > 0.45f && flash < 0.35f;
			foreach (Renderer sr in skinParts) if (sr != null) sr.enabled = showFace;
			for (int i = 0; i < face.Count; i++) if (face[i] != null) face[i].color = SbColors.A(faceColors[i], faceColors[i].a * alpha);
			DrawLegs(at, step, grounded, alpha);
			if (hpBack == null) return;
			// The bar is 1.8 radii wide and sits 1.55 radii above the centre; the fill is never
			// narrower than 0.01. Example: radius 0.62 and hp01 0.5 give a 1.116-wide bar with a
			// 0.558 fill.
			float w = Radius * 1.8f;
			Vector2 bar = at + new Vector2(-w * 0.5f, Radius * 1.55f);
			Fx.Stretch(hpBack, bar, bar + Vector2.right * w, 0.16f);
			Fx.Stretch(hpFill, bar, bar + Vector2.right * Mathf.Max(0.01f, w * Mathf.Clamp01(hp01)), 0.12f);
			hpBack.color = new Color(0.08f, 0.08f, 0.10f, 0.7f * alpha);
			hpFill.color = SbColors.A(Skin, 0.95f * alpha);
		}

		void DrawLegs(Vector2 at, float step, bool grounded, float alpha)
		{
			float R = Radius;
			Vector2 hipA = at + new Vector2(-0.28f * R, -0.62f * R);
			Vector2 hipB = at + new Vector2(0.28f * R, -0.62f * R);
			// Grounded legs swing opposite each other by sin(step) × 0.32 radii and drop 0.62
			// radii; airborne legs tuck to a fixed 0.12-radius offset and a shorter 0.42-radius
			// drop.
			float swing = grounded ? Mathf.Sin(step) * 0.32f * R : 0.12f * R;
			float drop = grounded ? 0.62f * R : 0.42f * R;
			Vector2 footA = hipA + new Vector2(swing, -drop);
			Vector2 footB = hipB + new Vector2(-swing, -drop);
			// A copied body gets stouter legs than the flat fallback.
			Fx.Stretch(legA, hipA, footA, (real ? 0.16f : 0.11f) * R);
			Fx.Stretch(legB, hipB, footB, (real ? 0.16f : 0.11f) * R);
			legA.color = legB.color = SbColors.A(real ? Skin : Rim, alpha);
		}

		internal void Destroy()
		{
			// Legs and health-bar sprites are made without Root as their parent, so they are
			// removed one by one; destroying Root removes the rest.
			SpriteRenderer[] extras = { legA, legB, hpBack, hpFill };
			foreach (SpriteRenderer s in extras) if (s != null) UnityEngine.Object.Destroy(s.gameObject);
			if (Root != null) UnityEngine.Object.Destroy(Root.gameObject);
		}
	}
}
