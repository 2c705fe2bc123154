/*
 * Shows the prompt GameObject while the action trigger is entered and hides it on exit; the prompt
 * starts hidden from Awake. Performing the action opens the servant manager through HomeUI.Shared.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

namespace Evnonex
{
    public class ServantManagerTrigger : MonoBehaviour, IActionTrigger
    {
        public GameObject goMessage;

        private void Awake() {
            this.goMessage.SetActive( false );
        }

        private void OnDestroy() {
            this.goMessage = null;
        }

        public void OnEnterActionTrigger() {
            this.goMessage.SetActive( true );
        }

        public void OnExitActionTrigger() {
            this.goMessage.SetActive( false );
        }

        public void OnPerformActionTrigger() {
            HomeUI.Shared.ShowServantManager();
        }
    };

};
