// Stand-in for InControl (input bindings): a player action's pressed state; no device feeds it here.
namespace InControl
{
    public class PlayerAction
    {
        public bool WasPressed { get; private set; }
    }

    public abstract class PlayerActionSet { }
}
