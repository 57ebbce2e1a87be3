// Stand-in for InControl (input bindings): player actions holding their pressed state, fed one frame at a time.
using System.Collections.Generic;

namespace InControl
{
    public class PlayerAction
    {
        public string Name { get; }
        public bool IsPressed { get; private set; }
        public bool WasPressed { get; private set; }
        public bool WasReleased { get; private set; }
        public PlayerAction(string name, PlayerActionSet owner) { Name = name; owner?.Actions.Add(this); }

        /// <summary>This frame's state (from the host's input); the press/release edges come from the last frame's.</summary>
        public void Update(bool down)
        {
            WasPressed = down && !IsPressed;
            WasReleased = !down && IsPressed;
            IsPressed = down;
        }
    }

    public abstract class PlayerActionSet
    {
        public List<PlayerAction> Actions { get; } = new List<PlayerAction>();
        protected PlayerAction CreatePlayerAction(string name) => new PlayerAction(name, this);
    }
}
