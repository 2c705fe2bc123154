/*
 * Runs the home screen's main menu, where each menu button opens a screen that is pushed onto a
 * LayeredUiManager. Other home UI, such as the top bar, reads that manager through the Shared
 * instance. Init waits for the UI camera and boot, then builds the manager on that camera and
 * wires the buttons. Update disables the listed menu buttons whenever any UI is stacked and
 * re-enables them when the stack empties. Most Show methods also return early on a non-empty
 * stack, so those screens can't be opened on top of another from here.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using EasyMobile;
using UnityAsync;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Evnonex {
    public class HomeUI : MonoBehaviourSingleton<HomeUI> {
        public Button btnRaid;
        public Button btnHero;
        public Button btnWeapon;
        public Button btnServant;
        public Button btnSetting;
        public Button btnStore;
        public Button btnTips;
        public Button btnRank;
        public Button btnServantSummon;
        public Button btnTestClear;

        /// <summary>
        /// Null until Init finishes and again after DoClose; Update checks for that, but the Show
        /// methods assume it is set.
        /// </summary>
        public LayeredUiManager UiManager {
            get;
            protected set;
        }

        [HideInInspector]
        public Camera uiCamera;

        /// <summary>
        /// Buttons that Update enables and disables with the stack; btnTestClear is not added, so
        /// it stays clickable while a UI is open.
        /// </summary>
        readonly List<Button> buttons = new List<Button>();
        HomeRootUICanvas uiCanvas;

        private void Start() {
            Init();
        }

        private async void Init() {
            if(IsInitialized) {
                return;
            }

            if(MonoBehaviourSingleton<UiCamera>.Shared == null) {
                await Await.Until(() => MonoBehaviourSingleton<UiCamera>.Shared != null);
            }

            // The waits run in order, so the UI camera must exist and boot must be ready before
            // the manager is created on that camera.
            await Await.Until(() => Boot.IsReady);

            uiCamera      = MonoBehaviourSingleton<UiCamera>.Shared.Camera;
            UiManager     = new LayeredUiManager(uiCamera);
            btnServant.onClick.AddListener(ShowServantManager);
            btnWeapon.onClick.AddListener(ShowWeaponBuilder);
            btnRaid.onClick.AddListener(ShowRaidUI);
            btnHero.onClick.AddListener(ShowHeroManager);
            btnSetting.onClick.AddListener(ShowSettingUI);
            btnStore.onClick.AddListener(Show_Store);
            btnTips.onClick.AddListener(ShowTips);
            btnRank.onClick.AddListener(ShowRanking);
            btnServantSummon.onClick.AddListener(ShowServantSummon);
            btnTestClear.onClick.AddListener(Handle_TestClear);
            buttons.Add(btnServant);
            buttons.Add(btnWeapon);
            buttons.Add(btnRaid);
            buttons.Add(btnHero);
            buttons.Add(btnSetting);
            buttons.Add(btnStore);
            buttons.Add(btnTips);
            buttons.Add(btnRank);
            buttons.Add(btnServantSummon);
            
            KyExtension.DWarning("[HomeUI].IsInitialized!!!");
            IsInitialized = true;
        }

        private void Handle_TestClear() {
            SceneManager.LoadScene("clear");
        }

        protected override void DoClose() {
            // Closes the manager before dropping the reference; from then on Update returns early.
            UiManager?.Close();
            UiManager   = null;
            uiCanvas = null;
            base.DoClose();
        }

        private void Update() {
            if(UiManager == null) {
                return;
            }
            
            // Checked every frame, so the buttons' enabled state follows the stack without needing
            // a change event.
            if(UiManager.Count > 0) {
                foreach(var button in buttons) {
                    button.enabled = false;
                }
            }
            else {
                foreach(var button in buttons) {
                    button.enabled = true;
                }
            }
        }

        /// <summary>
        /// Pushes the quit dialog without an empty-stack guard; HomeTopSoulUI calls this when
        /// Escape is pressed with nothing stacked.
        /// </summary>
        public void ShowQuitUI() {
            var ui = "home@HomeQuitUI".ToAssetPath().NewNow<HomeQuitUI>();
            UiManager.PushUi(ui);
        }

        public void ShowRanking() {
            // If game services are not initialized yet, this press only starts initialization, and
            // the leaderboard can only appear on a later press.
            if(GameServices.IsInitialized()) {
                GameServices.ShowLeaderboardUI("Highscore");
            }
            else {
                GameServices.Init();
            }
        }

        /// <summary>
        /// Unlike the guarded Show methods, this opens even when other UIs are already stacked.
        /// </summary>
        public void Show_Store() {
            MasterAudio.PlaySoundAndForget("Ok");
            var ui = "home@HomeStoreUI".ToAssetPath().NewNow<HomeStoreUI>();
            UiManager.PushUi(ui);
        }

        private void ShowSettingUI() {
            if(UiManager.Count > 0) {
                return;
            }

            MasterAudio.PlaySoundAndForget("Ok");
            var ui = "home@HomeSettingConfigUI".ToAssetPath().NewNow<HomeSettingConfigUI>();
            UiManager.PushUi(ui);
        }

        public void ShowServantManager() {
            if(UiManager.Count > 0) {
                return;
            }

            MasterAudio.PlaySoundAndForget("Ok");
            var ui = "home@HomeServantManageUI".ToAssetPath().NewNow<HomeServantManageUI>();
            UiManager.PushUi(ui);
        }

        public void ShowWeaponBuilder() {
            if(UiManager.Count > 0) {
                return;
            }

            MasterAudio.PlaySoundAndForget("Ok");
            var ui = "home@HomeWeaponUpgradeUI".ToAssetPath().NewNow<HomeWeaponUpgradeScrollUI>();
            // The list opens on the raid hero's first mastery type.
            ui.HeroModel = VKGameSystem.Shared.userData.RaidActiveHeroInstanceKey.LoadInstanceDB<HeroInstanceDbModel>();
            UiManager.PushUi(ui);
        }

        /// <summary>
        /// Same guard as the other menu screens, but the raid screen is started through
        /// HomeRaidReadyManager rather than pushed onto UiManager here.
        /// </summary>
        public void ShowRaidUI() {
            if(UiManager.Count > 0) {
                return;
            }

            MasterAudio.PlaySoundAndForget("Ok");
            HomeRaidReadyManager.CreateAndRun();
        }

        public void ShowHeroManager() {
            if(UiManager.Count > 0) {
                return;
            }

            MasterAudio.PlaySoundAndForget("Ok");
            var ui = "home@HomeHeroManageUI".ToAssetPath().NewNow<HomeHeroManageUI>();
            UiManager.PushUi(ui);
        }

        public void ShowServantSummon() {
            if(UiManager.Count > 0) {
                return;
            }

            MasterAudio.PlaySoundAndForget("Ok");
            var ui = "home@HomeServantSummonUI".ToAssetPath().NewNow<HomeServantSummonUI>();
            UiManager.PushUi(ui);
        }

        /// <summary>
        /// No empty-stack guard, so tips can open over another stacked UI.
        /// </summary>
        public void ShowTips() {
            MasterAudio.PlaySoundAndForget("Ok");
            var ui = "home@HomeTipUI".ToAssetPath().NewNow<HomeTipsUI>();
            UiManager.PushUi(ui);
        }
    }
}
