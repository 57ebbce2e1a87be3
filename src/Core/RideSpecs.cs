/*
 * Two plain settings records, for a wall ride and a ride, each holding only fields with defaults
 * and no behaviour.
 */
namespace StandverseCards.Core
{
    // Settings for a wall ride.
    internal sealed class WallRideSpec
    {
        internal bool Stick;
        internal float Speed = 9f;
        internal float Reach = 0.6f;
        internal float JumpKick = 12f;
        internal bool Ceilings = true;
        internal string Clip = "wallride";
    }

    // Settings for a ride.
    internal sealed class RideSpec
    {
        /// <summary>
        /// Height alone has no set default, so it starts at zero.
        /// </summary>
        internal float Height;
        internal float Speed = 15f;
        internal float Accel = 70f;
        internal string Mount = "";
        internal string Clip = "ride";
    }
}
