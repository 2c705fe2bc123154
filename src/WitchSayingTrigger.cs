/*
 * Shows a speech prompt with a localized line when the trigger is entered. Each perform plays the
 * "Ok" sound and advances through three lines in turn.
 */
using UnityEngine;
using TMPro;
using DarkTonic.MasterAudio;

namespace Evnonex
{
    public class WitchSayingTrigger : MonoBehaviour, IActionTrigger
    {
        public GameObject goMessage;

        private TMP_Text tMsg;
        /// <summary>
        /// Kept across exit and re-entry, so entering again shows the last line reached.
        /// </summary>
        private int messageIndex = 0;

        private void Awake() {
            this.tMsg = this.goMessage.GetComponentInChildren<TMP_Text>();
            this.goMessage.SetActive( false );
        }

        private void OnDestroy() {
            this.tMsg = null;
            this.goMessage = null;
        }

        public void OnEnterActionTrigger() {
            this.goMessage.SetActive( true );
            ShowMessage();
        }

        public void OnExitActionTrigger() {
            this.goMessage.SetActive( false );
        }

        public void OnPerformActionTrigger() {
            MasterAudio.PlaySoundAndForget( "Ok" );
            this.messageIndex++;
            ShowMessage();
        }

        private void ShowMessage() {
            // Cycles the key suffix 0, 1, 2, 0 and so on. An index of 4 gives key HOME.WITCH.MSG1.
            int uid = (messageIndex % 3);
            var msg = $"HOME.WITCH.MSG{uid}";
            this.tMsg.text = msg.ToLocalized();
        }
    };

};
