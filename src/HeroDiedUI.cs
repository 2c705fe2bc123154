/*
 * Death banner: Awake hides it right away, Show activates the object and fires the "fadeout"
 * animator trigger, and Hide deactivates it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Evnonex {
    public class HeroDiedUI : MonoBehaviourSingleton<HeroDiedUI> {
        private readonly int kFADEOUT_HASH = KyExtension.AnimatorHash("fadeout");

        [HideInInspector]
        public AnimatorHelper cachedHelper;

        protected override void Awake() {
            base.Awake();

            cachedHelper = GetComponent<AnimatorHelper>();
            Hide();
        }

        protected override void DoClose() {
            cachedHelper = null;
            base.DoClose();
        }

        /// <summary>
        /// The object is activated first so the animator is running when the trigger is set.
        /// </summary>
        public void Show() {
            gameObject.SetActive(true);
            cachedHelper.SetTrigger(kFADEOUT_HASH);
        }

        public void Hide() {
            gameObject.SetActive(false);
        }
    }
}
