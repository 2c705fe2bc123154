namespace Evnonex
{
    /// <summary>
    /// Singleton made once at boot, the same way as GameSettings.
    /// </summary>
    public class PlayerConfirmManager : ClosableBase {
        private static PlayerConfirmManager shared;

        public static PlayerConfirmManager Shared {
            get {
                return shared;
            }
        }

        public static PlayerConfirmManager Create() {
            // Shared stays null until Create has been called.
            if (shared == null) {
                shared = new PlayerConfirmManager();
            }
            return shared;
        }

        protected override void DoClose()
        {
            // Shared is cleared only if it still points at this instance.
            if (shared == this) {
                shared = null;
            }
        }
    }
}
