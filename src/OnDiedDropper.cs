/*
 * Drops souls when the HpUnit on the same object dies, using dropDefine's amount at this object's
 * position.
 */
using Sirenix.OdinInspector;
using UnityEngine;
namespace Evnonex
{
    /// <summary>
    /// 挂载于怪物上用路死亡掉落
    /// </summary>
    public class OnDiedDropper : SerializedMonoBehaviour {
        [BoxGroup("drop")]
        public DropDefine dropDefine;
        private HpUnit cachedHp;
        private void Awake() {
            cachedHp = GetComponent<HpUnit>();
        }

        private void OnDestroy() {
            cachedHp = null;
        }

        private void Start() {
            // Removing before adding leaves at most one subscription to Died.
            cachedHp.Died -= CachedHp_Died;
            cachedHp.Died += CachedHp_Died;
        }

        private void CachedHp_Died(HpUnit obj) {
            DropOnDied();
        }

        public void DropOnDied() {
            // An amount of zero or less drops nothing.
            if (dropDefine.amount <= 0) {
                return;
            }
            
            DropObjectSpawner.DropSoulsShuffle(dropDefine.amount, transform.position);
        }
    }

}
