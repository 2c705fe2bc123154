/*
 * Runs paralysis by claiming enable-playing tokens on the actor's body and action motions. It then
 * switches them off for one scaled second and on for half a second, repeating as many times as the
 * paralysis resist grade sets.
 */
using System.Collections;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// paralysis 상태이상의 actor 측 게임 연산을 담당하는 곳.
    /// </summary>
    public class ConditionParalysis : ConditionRunner
    {
        /// <summary>
        /// Stop counts per grade index. Index 0 gives 2 cycles, 3 seconds in all; index 4 gives 6
        /// cycles, 9 seconds.
        /// </summary>
        private static readonly int[] stopCountMap = new int[] {
            2, 3, 4, 5, 6
        };
        
        public ConditionParalysis() {
           
        }

        private CoBool.Token bodyPlayingEnableToken;
        private CoBool.Token actionPlayingEnableToken;

        public override void Close() {
            // Releases whichever tokens are still held. Setting them to null afterwards stops a
            // second Close from releasing them again.
            if(bodyPlayingEnableToken == null) { } else { bodyPlayingEnableToken.Release(); } bodyPlayingEnableToken = null;
            if(actionPlayingEnableToken == null) { } else { actionPlayingEnableToken.Release(); } actionPlayingEnableToken = null;
            base.Close();
        }

        /// <summary>
        /// Both values are written before either is updated, so the body and action motions switch
        /// together.
        /// </summary>
        private void SetPlayingEnableToken(bool enable) {
            bodyPlayingEnableToken.Value = enable;
            actionPlayingEnableToken.Value = enable;
            bodyPlayingEnableToken.Update(false);
            actionPlayingEnableToken.Update(false);
        }

        protected override IEnumerator CO_Run() {
            bodyPlayingEnableToken = actor.BodyMotion.EnablePlaying.ClaimToken(true);
            actionPlayingEnableToken = actor.ActionMotion.EnablePlaying.ClaimToken(true);
            int count = GetStopCount(Model.resist.conditions[ConditionTypes.PARALYSIS]);
            for(int i = 0; i < count; ++i) {
                SetPlayingEnableToken(false);
                yield return ScheduleExtension.WaitScaledSec(1f);
                SetPlayingEnableToken(true);
                yield return ScheduleExtension.WaitScaledSec(0.5f);
            }
            // The action token stays claimed until Close, which OnFinished reaches through
            // DefenseUnit.HandleConditionRunnerDestroyed.
            bodyPlayingEnableToken.Release();
            bodyPlayingEnableToken = null;
            OnFinished();
        }

        public static int GetStopCount(ResistGrades g)
        {
            return stopCountMap[(int)g];
        }
    }
}
