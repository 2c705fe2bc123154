/*
 * Kills projectiles that enter this trigger when their side matches hitMask. Any other unit with
 * hit points is left alone.
 */
using UnityEngine;

namespace Evnonex {
    public class ProjectileDestructor : MonoBehaviour {
        [SerializeField]
        private BattleSideFlags hitMask;

        private void OnTriggerEnter2D(Collider2D c) {
            var backup = c.GetHpUnit();
            if (backup == null) return;

            // 캐릭터가 사용한 투사체만 삭제
            if (backup.entityInfo.IsProjectile && backup.entityInfo.side.IsMatch(hitMask)) {
                backup.Kill();
            }
        }
    }
}
