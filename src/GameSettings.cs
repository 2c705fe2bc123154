/*
 * Holds one shared set of loaded settings assets: actor colors, weapon arts config and the generic
 * settings. Create builds the instance on its first call and returns the same one afterwards. The
 * private constructor loads everything at once. Shared is null until Create is called, and again
 * after that instance is closed.
 */
using UnityEngine;
namespace Evnonex
{
    
    /// <summary>
    /// 虽然叫GameSettings，但是动态的资源也可能会在这里
    /// </summary>
    public class GameSettings : ClosableBase{
        private static GameSettings shared;
        public BattleActorColors actorColors;
        public WeaponArtsConfig artsConfig;
        public GenericSettingsAsset generic;
        
        private GameSettings() {
            IsLoaded = false;
            Load();
        }

        public static GameSettings Shared {
            get {
                return shared;
            }
        }

        public static GameSettings Create() {
            if (shared == null) {
                shared = new GameSettings();
            }
            return shared;
        }

        /// <summary>
        /// A static flag, so it reflects whichever instance last ran Load.
        /// </summary>
        public static bool IsLoaded {get; protected set;}

        protected override void DoClose()
        {
            actorColors = null;
            artsConfig = null;
            // Clears the shared reference only when it points at this instance.
            if (shared == this) {
                shared = null;
            }
        }

        public void Load() {
            KyExtension.DLog("GameSettings.Create And Loaded");
            actorColors = CacheManagerExtension.LoadResourceAsset<BattleActorColors>("Data/actorColors");
            artsConfig = CacheManagerExtension.LoadResourceAsset<WeaponArtsConfig>("Data/artsConfig");
            generic = GenericSettingsAsset.Load();
            IsLoaded = true;
        }
    }

}
