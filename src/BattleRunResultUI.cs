/*
 * Result panel shown at the end of a run. New creates it from a resource and binds its canvas to
 * the UI camera. ShowResult runs CO_Result on the scheduler, which counts the soul, core and
 * boss-kill totals up by one per frame, and a pointer click on the panel jumps them straight to
 * their final values. For users without the starter pack, the continue button stays disabled until
 * an interstitial ad completes, or until the count-up finds no ad ready.
 */
using System.Collections;
using Keiwando.BigInteger;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Evnonex {
    public class BattleRunResultUI : MonoBehaviourSingleton<BattleRunResultUI>, IPointerClickHandler {
        public TMP_Text tScore;
        public TMP_Text tSoulAmount;
        public TMP_Text tCoreAmount;
        public TMP_Text tBossKillCount;
        public Button btnContinue;

        /// <summary>
        /// Set by the continue button and polled by the composer's death sequence.
        /// </summary>
        public bool IsContinueClicked;

        private Scheduler.UpdateHandle handleResult;

        /// <summary>
        /// Set by OnPointerClick so the next frame of CO_Result shows the final totals. CO_Result
        /// clears it again when it finishes.
        /// </summary>
        private bool isClicked;

        public static BattleRunResultUI New() {
            var ui = "UI/Battle/RESULT-UI".NewResourceGameObjectAsset<BattleRunResultUI>();
            ui.GetComponent<Canvas>().worldCamera = UiCamera.Shared.Camera;
            return ui;
        }

        /// <summary>
        /// Stops the count-up coroutine before the text references it writes to are cleared.
        /// </summary>
        protected override void DoClose() {
            handleResult.Invalidate();

            tScore = null;
            tSoulAmount = null;
            tCoreAmount = null;
            tBossKillCount = null;
            btnContinue = null;

            base.DoClose();
        }

        private void OnEnable() {
        }

        private void OnDisable() {
            EasyMobile.Advertising.InterstitialAdCompleted -= Hanlde_InterstitialAdComplete;
        }

        /// <summary>
        /// Registers the continue handler. For users without the starter pack, it also subscribes
        /// to ad completion and disables the button; OnDisable removes that subscription.
        /// </summary>
        void Start() {
            btnContinue.onClick.AddListener(Handle_ClickContinue);
            if (!VKGameSystem.Shared.userData.isOwnStarterPack) {
                EasyMobile.Advertising.InterstitialAdCompleted += Hanlde_InterstitialAdComplete;
                btnContinue.enabled = false;
            }
        }

        private void Hanlde_InterstitialAdComplete(EasyMobile.InterstitialAdNetwork arg1,
            EasyMobile.AdPlacement arg2) {
            btnContinue.enabled = true;
        }


        private void Handle_ClickContinue() {
            IsContinueClicked = true;
        }


        public void ShowResult() {
            ScheduleExtension.StartSchedulerUpdate(CO_Result(), ref handleResult);
        }


        IEnumerator CO_Result() {
            var tsoul = RaidRunContext.Shared.CollectedSouls;
            var tcore = RaidRunContext.Shared.CollectedCores;
            var tbosskill = RaidRunContext.Shared.BossKillCouint;
            tScore.text = RaidRunContext.Shared.Score.ToString();

            BigInteger soul = 0;
            BigInteger core = 0;
            int kill = 0;

            // Because this is a do-while loop, it runs at least one frame even when all totals are
            // zero. A soul total of 3 with no click takes three frames for the souls to reach 3.
            do {
                yield return null;

                if (isClicked) {
                    soul = tsoul;
                    core = tcore;
                    kill = tbosskill;
                } else {
                    if (soul < tsoul) soul += 1;
                    if (core < tcore) core += 1;
                    if (kill < tbosskill) kill += 1;
                }

                tSoulAmount.text =
                    string.Format(
                        "{0}"
                        , soul);
                tCoreAmount.text =
                    string.Format(
                        "{0}"
                        , core);
                tBossKillCount.text =
                    string.Format(
                        "{0}"
                        ,kill);
            } while (soul < tsoul || core < tcore || kill < tbosskill);


            // The ad check only happens once the counters have reached their totals. If no
            // interstitial is ready, the button is enabled here instead of through the ad-complete
            // handler.
            isClicked = false;
            if (!VKGameSystem.Shared.userData.isOwnStarterPack) {
                if (EasyMobile.Advertising.IsInterstitialAdReady()) {
                    EasyMobile.Advertising.ShowInterstitialAd();
                } else
                    btnContinue.enabled = true;
            }
            handleResult.Invalidate();
        }

        public void OnPointerClick(PointerEventData eventData) {
            isClicked = true;
        }
    }
}
