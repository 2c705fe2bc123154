/*
 * Shows a top bar over the home screen's stacked UIs, with a back button and the player's soul and
 * core counts, and handles the Escape key. Init waits for boot and for HomeUI to finish its own
 * setup, because everything here reads HomeUI's UiManager. After that, Update shows or hides the
 * bar every frame from whatever UI is on top of that stack and refreshes the counts. Back actions
 * cancel the top UI through the same manager.
 */
using System;
using Cinemachine;
using DarkTonic.MasterAudio;
using EasyMobile;
using TMPro;
using UnityAsync;
using UnityEngine;
using UnityEngine.UI;

namespace Evnonex {
    public class HomeTopSoulUI : MonoBehaviourSingleton<HomeTopSoulUI> {
        public Button btnBack;
        public RectTransform nodeTop;
        public TMP_Text txtSouls;
        public TMP_Text txtCores;

        protected override void DoClose() {
            btnBack = null;
            nodeTop = null;
            txtSouls = null;
            txtCores = null;
            base.DoClose();
        }

        private void Start() {
            Init();
        }

        private async void Init() {
            if(IsInitialized) {
                return;
            }

            btnBack.onClick.AddListener(Handle_BackClicked);
            // Starts disabled; Handle_UiStackChanged turns it on once the manager reports a
            // non-empty stack.
            btnBack.enabled = false;
            // Init is async void, so Start returns at once and Update skips its work until
            // IsInitialized is set below.
            await Await.Until(() => Boot.IsReady && MonoBehaviourSingleton<HomeUI>.Shared != null);
            if(!MonoBehaviourSingleton<HomeUI>.Shared.IsInitialized) {
                await Await.Until(() => MonoBehaviourSingleton<HomeUI>.Shared.IsInitialized);
            }
            MonoBehaviourSingleton<HomeUI>.Shared.UiManager.UiStackChanged += Handle_UiStackChanged;
            Hide();
            IsInitialized = true;
        }

        private void Update() {
            if(!IsInitialized) {
                return;
            }

            if(MonoBehaviourSingleton<HomeUI>.Shared.UiManager.Count > 0) {
                // A top UI that implements INoTopUI hides the bar; any other top UI shows it.
                var topUi = MonoBehaviourSingleton<HomeUI>.Shared.UiManager.PeekTopUi as INoTopUI;
                if(topUi == null) {
                    Show();
                }
                else {
                    Hide();
                }
            }
            else {
                Hide();
            }

            UpdateSouls();
            //확인 팝업 밑에 ui를 클릭시키는 버그를 발견해서, 일단 여기서 처리한다
            if(Input.GetKeyUp(KeyCode.Escape)) {
                // With something stacked, Escape acts as the back button only while that button is
                // both active and enabled; with an empty stack it opens the quit dialog instead.
                if(MonoBehaviourSingleton<HomeUI>.Shared.UiManager.Count > 0) {
                    if(btnBack.gameObject.activeSelf && btnBack.enabled) {
                        Handle_BackClicked();
                    }
                }
                else {
                    MonoBehaviourSingleton<HomeUI>.Shared.ShowQuitUI();
                }
            }
        }

        private void Show() {
            btnBack.gameObject.SetActive(true);
            nodeTop.gameObject.SetActive(true);
            UpdateSouls();
        }

        private void Hide() {
            btnBack.gameObject.SetActive(false);
            nodeTop.gameObject.SetActive(false);
        }

        public void UpdateSouls() {
            var userData = VKGameSystem.Shared.userData;
            // The format groups thousands and keeps at least one digit: 1234567 becomes 1,234,567
            // where the culture uses commas, and 0 stays 0.
            txtSouls.text = string.Format("{0:#,##0}", userData.souls);
            txtCores.text = string.Format("{0:#,##0}", userData.cores);
        }

        private void Handle_UiStackChanged(int ui_num) {
            // A positive ui_num enables the back button; zero or less disables it.
            btnBack.enabled = ui_num > 0;
        }

        private void Handle_BackClicked() {
            MasterAudio.PlaySoundAndForget("Cancel");
            MonoBehaviourSingleton<HomeUI>.Shared.UiManager.CancelUi();
        }
    }
}
