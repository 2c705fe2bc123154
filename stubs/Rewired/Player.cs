// Stand-in for Rewired.Player (Rewired input plug-in): the button and axis queries of a player.
// No controller is bound here (the host's touches reach the hero through the game's own touch
// handling), so every action stays at rest: no axis moves and no button is pressed.
namespace Rewired
{
    public class Player
    {
        internal Player() { }

        public float GetAxis(int actionId) { return 0f; }

        public float GetAxisTimeActive(int actionId) { return 0f; }

        public float GetButtonTimePressed(int actionId) { return 0f; }

        public bool GetButtonDown(int actionId) { return false; }

        public bool GetButtonUp(int actionId) { return false; }

        public bool GetButtonShortPress(int actionId) { return false; }

        public bool GetButtonShortPressUp(int actionId) { return false; }

        public bool GetButtonLongPress(int actionId) { return false; }

        public bool GetButtonLongPressUp(int actionId) { return false; }
    }
}
