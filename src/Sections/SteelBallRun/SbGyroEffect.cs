using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib.Cards;
using UnityEngine;

namespace StandverseCards.Sections.SteelBallRun
{
    // Gyro Zeppeli: each block throws a Steel Ball the way the caster aims.
    //   Zeppeli Healing - token card, reachable once Gyro Zeppeli is held.
    //   Spin Ricochet   - token card; while held, thrown balls ricochet.

    internal static class SbGyro
    {
        internal static void Register()
        {
            // The token cards are only reachable once the matching caster is held
            // somewhere in the run.
            CardGate.RequireAny("Zeppeli Healing", "Gyro Zeppeli");
            CardGate.RequireAny("Spin Ricochet", "Gyro Zeppeli");
            CustomCard.BuildCard<SbGyroCard>();
            CustomCard.BuildCard<SbZeppeliHealingCard>();
            CustomCard.BuildCard<SbSpinRicochetCard>();
        }

        // Round begin sweeps away any ball or twirl effect a cut round left behind.
        internal static void Clear(bool battleStart)
        {
            SbGyroBall.ClearAll();
            // Twirls are cleared scene-wide, not only for one player.
            foreach (SbGyroTwirl t in Object.FindObjectsOfType<SbGyroTwirl>())
                if (t != null) Object.Destroy(t);
        }
    }

    // The technique itself: throw a ball, with the ricochet token read live off
    // this player.
    public class SbGyroEffect : BlockTechnique
    {
        private float nextThrow;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The owner's balls are removed with the effect so none stay in flight with no live
            // owner.
            if (player != null) SbGyroBall.RemoveOwner(player);
        }

        // The rounds-battle reload disables effects and leaves their timers behind.
        private void OnDisable() { nextThrow = 0f; }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Cine.Now < nextThrow) return;
            if (TimeStop.IsFrozen(player)) return;
            // Only a limited number of this player's balls may be out at once.
            if (SbGyroBall.Out(player) >= Mathf.Clamp(SbGyroCfg.Balls.Value, 1, 4)) return;

            // A 0.2 s gap between throws stops one block from launching several balls.
            nextThrow = Cine.Now + 0.2f;

            Vector2 fwd = AimOwner();
            // Spawns just outside the body, one radius plus 0.4 along the aim, so the ball clears
            // the thrower.
            Vector2 at = Technique.Ahead((Vector2)transform.position, fwd, Players.Radius(player) + 0.4f);

            // Holding Spin Ricochet adds this effect, so its presence is the read.
            int bounces = player.GetComponent<SbSpinRicochetEffect>() != null
                ? Mathf.Clamp(SbGyroCfg.Ricochets.Value, 0, 6) : 0;

            SbGyroBall.Launch(player, at, fwd * SbGyroBall.ThrowSpeed, bounces);
            SbLog.Once("gyro_throw", string.Format(
                "Gyro Zeppeli: Steel Ball thrown for the first time ({0} ricochets).", bounces));
        }
    }

    // Zeppeli Healing and Spin Ricochet carry no behaviour of their own; their
    // component's mere presence is read elsewhere.
    public class SbZeppeliHealingEffect : MonoBehaviour { }
    public class SbSpinRicochetEffect : MonoBehaviour { }
}
