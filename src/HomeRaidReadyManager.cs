/*
 * Runs the raid setup flow as a single shared object. CreateAndRun creates the run context and
 * resets the soul cost. It starts a scheduled sequence that pushes the hero select UI, then the
 * ready UI, and waits for a CONFIRM from each one. After that it pays the accumulated soul cost,
 * counts and saves the run, and loads the battle scene. OnChildUiReturn drives the flow: CONFIRM
 * moves the sequence on, CANCEL "prev" starts it over, and any other cancel tears it down.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DarkTonic.MasterAudio;
using Keiwando.BigInteger;
using TMPro;
using Newtonsoft.Json.Linq;


namespace Evnonex
{
    public class HomeRaidReadyManager : IClosable, IUiReturnListener
    {
        public static HomeRaidReadyManager Shared { get; protected set; } = null;

        /// <summary>
        /// The total soul price of the scale-ups bought in HomeRaidDepthUI. It is charged only when
        /// the raid starts.
        /// </summary>
        public long soulScaleCost = 0L;

        Scheduler.UpdateHandle handleSequence;

        bool waitConfirm = true;

        /// <summary>
        /// The handler is removed before it is added, so the subscription is not duplicated.
        /// </summary>
        HomeRaidReadyManager()
        {
            MonoBehaviourSingleton<HomeUI>.Shared.UiManager.UiStackChanged -= Hanlde_UiStackChanged;
            MonoBehaviourSingleton<HomeUI>.Shared.UiManager.UiStackChanged += Hanlde_UiStackChanged;
        }

        public static void CreateAndRun()
        {
            // An existing instance is reused, and Run restarts its state.
            if (Shared == null) {
                Shared = new HomeRaidReadyManager();
            }

            Shared.Run();

            MasterAudio.StopPlaylist();
            MasterAudio.StartPlaylist("raid");
        }

        /// <summary>
        /// Stops the sequence and clears the shared instance, so the next CreateAndRun builds a new
        /// one.
        /// </summary>
        static void Destroy()
        {
            Shared?.Close();
            Shared = null;

            MasterAudio.StopPlaylist();
            MasterAudio.StartPlaylist("home");

            KyExtension.DLog("Destory()");
        }

        void Hanlde_UiStackChanged(int count)
        {

        }

        public void Close()
        {
            handleSequence.Invalidate();
        }

        void Run()
        {
            RaidRunContext.Create();
            // The cost is reset here, so going back with "prev" drops any scale-ups bought
            // earlier.
            this.soulScaleCost = 0L;
            this.CO_Sequence().StartSchedulerUpdate(ref handleSequence);
        }

        IEnumerator CO_Sequence()
        {
            yield return null;

            //Hero select ui
            var select_hero_ui = "home@HomeRaidHeroSelectUI".ToAssetPath().NewNow<HomeRaidHeroSelectUI>();
            // Passing this as the listener sends the panel's close result to OnChildUiReturn.
            MonoBehaviourSingleton<HomeUI>.Shared.UiManager.PushUi(select_hero_ui, this);

            waitConfirm = true;
            yield return ScheduleExtension.WaitUntil(this, () => !waitConfirm);

            //Ready Ui
            var ready_ui = "home@HomeRaidReadyUI".ToAssetPath().NewNow<HomeRaidReadyUI>();
            MonoBehaviourSingleton<HomeUI>.Shared.UiManager.PushUi(ready_ui, this);

            // The flag is set back to true because the first CONFIRM left it false, and otherwise
            // the second wait would end at once.
            waitConfirm = true;
            yield return ScheduleExtension.WaitUntil(this, () => !waitConfirm);

            KyExtension.DLog(string.Format("READY COMPLETE! RAID START! {0}", this.soulScaleCost));

            var ud = VKGameSystem.Shared.userData;
            if (ud.TryPaySouls(this.soulScaleCost))
            {
                MasterAudio.PlaySoundAndForget("Purchase");
                yield return ScheduleExtension.WaitScaledSec(0.5f);
            }
            else {
                // If the souls cannot be paid, the raid still starts, but with the soul scale
                // reset instead of the bought one.
                RaidRunContext.Shared.ResetSoulScale();
            }

            VKGameSystem.Shared.userData.battleRunCount++;
            VKGameSystem.Shared.SaveUserData();

            SceneManager.LoadScene("battle-root");
        }

        //MARK: - IUiReturnListener
        
        public void OnChildUiReturn(LayeredUiManager.UiReturn r)
        {
            switch(r.type)
            {
                case LayeredUiReturnTypes.CONFIRM: {
                    this.waitConfirm = false;
                }
                break;

                case LayeredUiReturnTypes.CANCEL: {
                    // A null or non-string value that casts to null is treated as a full cancel
                    // and goes to Destroy.
                    if ((string)r.value == "prev")
                    {
                        Run();
                    }
                    else
                    {
                        Destroy();
                    }
                }
                break;
            }
        }
    }
}
