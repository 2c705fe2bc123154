/*
 * Creates pickups by type and scatters them at a position. New loads the prefab for a type under
 * the stage's object node and stamps the type onto it. The Drop helpers start each pickup's
 * hero-catch toss and register it with BattleRunComposer.AddRoomMortal. DropSoulsShuffle splits a
 * soul amount into big, medium and small pickups worth 10, 5 and 1.
 */
using UnityEngine;

namespace Evnonex
{
    public class DropObjectSpawner : MonoBehaviour{
        public enum Types {
            SMALL,
            MEDIUM,
            BIG,
            CORE,
            POTION,
        }
        public Types type;
        public const int kAMOUNT_SMALL = 1;
        public const int kAMOUNT_MEDIUM = 5;
        public const int kAMOUNT_BIG = 10;
        
        /// <summary>
        /// SMALL, and any value not listed, loads the small soul.
        /// </summary>
        public static DropObject New(Types type) {
            DropObject drop = null;
            switch (type)
            {
                case Types.MEDIUM:
                drop = CacheManagerExtension.NewResourceGameObjectAsset<DropObject>("Drop/soul-medium", BattleStage.Shared.NodeObject);
                break;
                
                case Types.BIG:
                drop = CacheManagerExtension.NewResourceGameObjectAsset<DropObject>("Drop/soul-big", BattleStage.Shared.NodeObject);
                break;
                
                case Types.CORE:
                drop = CacheManagerExtension.NewResourceGameObjectAsset<DropObject>("Drop/soul-core", BattleStage.Shared.NodeObject);
                break;
                
                case Types.POTION:
                drop = CacheManagerExtension.NewResourceGameObjectAsset<DropObject>("Drop/potion", BattleStage.Shared.NodeObject);
                break;
                
                default:
                drop = CacheManagerExtension.NewResourceGameObjectAsset<DropObject>("Drop/soul-small", BattleStage.Shared.NodeObject);
                break;
            }
            // A reused instance that already has a spawner keeps it, with its type overwritten.
            var spawner = drop.gameObject.GetOrAddComponent<DropObjectSpawner>();
            spawner.type = type;
            return drop;
        }

        public static void DropPotion(Vector2 pos) {
            var drop = DropObjectSpawner.New(Types.POTION);
            drop.DropAndHeroCatch(pos);
            BattleRunComposer.AddRoomMortal(drop);
        }

        public static void DropCore(Vector2 pos) {
            var drop = DropObjectSpawner.New(Types.CORE);
            drop.DropAndHeroCatch(pos);
            BattleRunComposer.AddRoomMortal(drop);
        }

        public static void DropSoulsShuffle(int raw_amount, Vector2 pos) {
            float amount = raw_amount;
            // Greedy split from largest to smallest: 27 gives 2 big, 1 medium and 2 small.
            int big = Mathf.FloorToInt(amount / kAMOUNT_BIG);
            amount -= big * kAMOUNT_BIG;
            
            int medium = Mathf.FloorToInt(amount / kAMOUNT_MEDIUM);
            amount -= medium * kAMOUNT_MEDIUM;
            int small = Mathf.FloorToInt(amount);
            // 高值转低值的机率
            if (big > 0 && Random.Range(0, 100) < 30) {
                // A 30% chance that one big becomes two mediums, which keeps the total the same.
                big--;
                medium += 2;
            }
            if (medium > 0 && Random.Range(0, 100) < 40) {
                // A 40% chance that one medium becomes five smalls. This can use a medium made
                // just above, so 27 may end as 1 big, 2 medium and 7 small.
                medium--;
                small += 5;
            }

            // Each pickup gets its own random toss from the same point.
            for (int i = 0; i < big; ++i) {
                var drop = DropObjectSpawner.New(Types.BIG);
                drop.DropAndHeroCatch(pos);
                BattleRunComposer.AddRoomMortal(drop);
            }

            for (int i = 0; i < medium; ++i) {
                var drop = DropObjectSpawner.New(Types.MEDIUM);
                drop.DropAndHeroCatch(pos);
                BattleRunComposer.AddRoomMortal(drop);
            }

            for (int i = 0; i < small; ++i) {
                var drop = DropObjectSpawner.New(Types.SMALL);
                drop.DropAndHeroCatch(pos);
                BattleRunComposer.AddRoomMortal(drop);
            }
        }
    }

}
