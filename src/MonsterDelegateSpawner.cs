/*
 * One monster spawn point. SpawnMonster shows a spawning effect sized for the model, waits 0.3
 * scaled seconds, then creates the monster under the active room's node and tags it with the
 * model's database key. type groups spawners within a wave so that they share one model.
 */
using System;
using System.Threading.Tasks;
using UnityAsync;
using UnityEngine;

namespace Evnonex {
    public class MonsterDelegateSpawner : MonoBehaviour {
        /// <summary>
        /// Spawners with an equal type in one wave receive the same randomly chosen model.
        /// </summary>
        public int type;

        public async Task<MonsterUnit> SpawnMonster(AiActorBaseModel bmodel) {
            var pos = transform.position.XY0();
            var fx = Fx.NewSpawningFx(bmodel.spawnFxSize, pos);
            var vfx = fx.GetComponent<FxObject>();

            await Await.Coroutine(ScheduleExtension.WaitScaledSec(0.3f));
            var root = BattleRunComposer.Shared.ActiveRoom.nodeObject;
            var m = bmodel.pathAsset.NewNow<MonsterUnit>(root, pos);
            m.modelKey = bmodel.GetDbKey();
            KyExtension.DLog($"[Monster.Spawned] {m.name} ({m.transform.position})");

            return m;
        }
    }
}
