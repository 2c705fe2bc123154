/*
 * Spawns the raid's active hero and its battle-active servants once BattleStage is ready, if
 * autoSpawn is set. It spawns them again whenever the raid active hero key changes.
 */
using UnityAsync;
using UnityEngine;

namespace Evnonex {
    public class HeroSpawner : MonoBehaviour {
        public bool autoSpawn;

        private async void Start() {
            await Await.Until(()=> {
                return BattleStage.IsReady;
            });


            // Removing the handler before adding it keeps it from being registered twice.
            VKGameSystem.Shared.DidRaidActiveHeroInstanceKeyChanged -= Handle_DidActiveHeroChanged;
            VKGameSystem.Shared.DidRaidActiveHeroInstanceKeyChanged += Handle_DidActiveHeroChanged;
            if (autoSpawn) {
                Respawn();
            }
        }


        private void OnDestroy() {
            VKGameSystem.Shared.DidRaidActiveHeroInstanceKeyChanged -= Handle_DidActiveHeroChanged;
        }


        private void Handle_DidActiveHeroChanged(UserGameData user, string oldvalue, string newvalue) {
            Respawn();
        }


        private async void Respawn() {
            // A respawn keeps the current hero's position; the spawner's own position is used only
            // when no hero exists yet.
            Vector2 target = BattleStage.Shared.Hero != null
                ? BattleStage.Shared.Hero.WorldPosition2D
                : (Vector2)transform.position;

            KyExtension.DLog($"[RESPAWN] {target}");


            UserGameData data = VKGameSystem.Shared.userData;

            await BattleStage.Shared.SpawnHero(target, data.RaidActiveHeroInstanceKey);

            // Servants are placed at the same target point, only after the hero spawn has
            // completed.
            ServantInstanceModel[] actives = data.GetBattleActiveInstancedServantModels();
            foreach (ServantInstanceModel im in actives) {
                BattleStage.Shared.SpawnServant(target, im);
            }
        }
    }
}
