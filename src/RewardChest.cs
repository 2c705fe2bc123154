/*
 * A reward chest that falls straight down with bounces, plays its open animation, then scatters
 * souls, cores and a potion from its drop point. It shows height by moving its view node, using
 * its own JumpMover2D, and holds the running coroutine in handleDrop. The drop amounts are read
 * only after the open animation, so they can be set up to that point. When the stage room is
 * cleaned up, the chest destroys itself.
 */
using UnityEngine;
namespace Evnonex
{
    public class RewardChest : MonoBehaviour , IRoomCleanup{
        public Transform nodeView;
        public Transform nodeShadow;
        public Transform nodeDropPoint;
        private Vector2 viewOffset;
        private JumpMover2D mover;
        private AnimatorHelper aniHelper;
        private Scheduler.UpdateHandle handleDrop;
        /// <summary>
        /// Computed once and shared by all chests.
        /// </summary>
        private static readonly int kOPEN_HASH = KyExtension.AnimatorHash("open");
        private void Awake() {
            viewOffset = nodeView.localPosition;
            mover = new JumpMover2D();
            aniHelper = GetComponent<AnimatorHelper>();
        }

        private void OnDestroy() {
            handleDrop.Invalidate();
            mover = null;
            aniHelper = null;
            nodeDropPoint = nodeShadow = nodeView = null;
        }

        public float JumpHeight {
            get {
                return nodeView.localPosition.y - viewOffset.y;
            }
            set {
                nodeView.SetLocalY(value + viewOffset.y);
            }
        }

        public int SoulDropAmount {get; set;}
        public int CoreDropAmount {get; set;}
        public int PotionDropAmount {get; set;}

        public void DropAndOpen(Vector2 pos, float height = 3f) {
            this.transform.position = pos;
            CO_DropAndOpen(height).StartSchedulerUpdate(ref handleDrop);
        }

        private System.Collections.IEnumerator CO_DropAndOpen(float height) {
            // Always starts 1 above the ground. The height argument is the upward speed, and with
            // zero ground push the chest drops in place.
            JumpHeight = 1f;
            mover.Init();
            mover.AddImpactForce(
                Vector2.zero, 
                0f, 
                height
            );
            mover.Position = transform.position;
            mover.JumpHeight = JumpHeight;
            int ground_count = 0;
            while (true) {   
                this.SetWorldPosition2D(mover.UpdateTime(Time.deltaTime * 1.5f));
                if (mover.UpdateGroundBounce(0f, 0.8f)) {
                    ground_count++;
                }
                JumpHeight = mover.JumpHeight;
                // Stops after the second ground touch even if the chest is still bouncing; the
                // height is then snapped to 0.
                if (ground_count >= 2) {
                    break;
                }
                yield return null;
            }
            JumpHeight = 0f;
            // Waits for the open animation to finish before anything drops.
            yield return aniHelper.SetTriggerAndWaitFinish(kOPEN_HASH);
            if (SoulDropAmount > 0) {
                DropObjectSpawner.DropSoulsShuffle(SoulDropAmount, nodeDropPoint.position);
            }
            // One core pickup per unit, but at most one potion whatever the potion amount.
            if (CoreDropAmount > 0) {
                for (int i = 0; i < CoreDropAmount; ++i) {
                    DropObjectSpawner.DropCore(nodeDropPoint.position);
                }
            }
            if (PotionDropAmount > 0) {
                DropObjectSpawner.DropPotion(nodeDropPoint.position);
            }
        }

        #region IRoomCleanup Members

        public void OnStageRoomCleanup()
        {
            Destroy(gameObject);
        }

        #endregion
    }
}
