/*
 * Trigger that fires once when the hero passes through it. It drops the room's sub camera priority
 * to 0, moves the main room camera to the top and makes it follow the battle camera target, raises
 * DidEnterHero, and destroys its own object. Entities that are not hero characters are ignored.
 */
using System;
using Cinemachine;
using UnityEngine;

namespace Evnonex {
    public class BossRoomTrigger : MonoBehaviour {
        private void OnDestroy() {
            // Clears subscribers so this destroyed trigger holds no references to them.
            DidEnterHero = null;
        }

        private void OnTriggerEnter2D(Collider2D c) {
            var e = c.GetEntity();
            if (e == null) return;


            // 히어로는 보스룸으로 들어감
            if (e.entityInfo.IsHeroCharacter) {
                var stageRoom = FindObjectOfType<StageRoom>();

                if (stageRoom != null) {
                    stageRoom.vcamSub.Priority = 0; // 방에 들어갔던 카메라 다시 원복.
                    stageRoom.vcam.MoveToTopOfPrioritySubqueue();
                    stageRoom.vcam.Follow = BattleStage.Shared.BattleCamera.cameraTarget;
                }
                DidEnterHero?.Invoke();
                Destroy(gameObject);
            }
        }


        public event Action DidEnterHero;
    }
}
