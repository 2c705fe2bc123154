/*
 * Keeps battle actors in linked lists grouped by their EntityInfo, with the monster-side character
 * list also held as cachedMonsterUnits so target queries can walk it directly. Enter appends an
 * actor, stores its node on the actor for Exit to unlink, hooks its HP death event and raises
 * AiUnitEnterWorld; Exit undoes this. Queries fill reused buffers with pooled DistanceInfo or
 * DirectionInfo records inside a lease scope, sort them and return the best candidate cast to T.
 */
using System;
using System.Collections.Generic;

namespace Evnonex
{
    /// <summary>
    /// Pooled record of a candidate and its squared distance; Close drops the target so a pooled
    /// instance holds no actor.
    /// </summary>
    public class DistanceInfo : IClosable
    {
        public object target;
        public float sqDistance;

        public void Close()
        {
            target = null;
        }

        /// <summary>
        /// Ascending order by squared distance; List.Sort is unstable, so equal distances may come
        /// out in either order.
        /// </summary>
        public static int CompareDistance(DistanceInfo a, DistanceInfo b)
        {
            float fa = a.sqDistance;
            float fb = b.sqDistance;

            if (fa < fb) return -1;
            else if (fa > fb) return 1;
            else return 0;
        }
    }
    public class World : ClosableBase
    {
        /// <summary>
        /// dir is the unit vector toward the actor and error its angle in degrees from the
        /// requested direction.
        /// </summary>
        public class DirectionInfo : IClosable
        {
            public BattleActor actor;
            public UnityEngine.Vector2 dir;
            public float error;
            public void Close()
            {
                actor = null;
            }
        }

        public event Action<BattleActor> AiUnitEnterWorld;
        public event Action<BattleActor> AiUnitExitWorld;
        public event Action<BattleActor> AiUnitDied;

        /// <summary>
        /// One list per entity info, created on demand by Enter.
        /// </summary>
        protected Dictionary<BattleEntityInfo, LinkedList<BattleActor>> aiUnitMap = new Dictionary<BattleEntityInfo, LinkedList<BattleActor>>();
        /// <summary>
        /// The same list object the constructor stores under the monster-side character key, so
        /// units whose EntityInfo matches that key land here.
        /// </summary>
        public LinkedList<BattleActor> cachedMonsterUnits;
        private readonly List<DistanceInfo> distanceBuffer = new List<DistanceInfo>();
        private List<DirectionInfo> directionBuffer = new List<DirectionInfo>();

        public World()
        {
            cachedMonsterUnits = new LinkedList<BattleActor>();
            aiUnitMap.Add(
                new BattleEntityInfo() { flags = BattleEntityFlags.CHARACTER, side = BattleSideFlags.MONSTER_SIDE },
                cachedMonsterUnits);// 몬스터 진영
        }

        public override void ClearEvent()
        {
            base.ClearEvent();
            AiUnitEnterWorld = null;
            AiUnitExitWorld = null;
            AiUnitDied = null;
        }
        protected override void DoClose()
        {
            cachedMonsterUnits = null;
            aiUnitMap = null;
        }

        /// <summary>
        /// Each group is copied first because Exit removes from the list being walked; events are
        /// suppressed.
        /// </summary>
        private void ReleaseObjects()
        {
            foreach (var group in aiUnitMap)
            {
                var cloned_list = new List<BattleActor>(group.Value);
                foreach (var m in cloned_list)
                {
                    Exit(m, true);
                }
            }
        }
        
        public void Enter(BattleActor unit)
        {
            if (IsClosed || unit == null) return;

            LinkedList<BattleActor> list;
            if(!aiUnitMap.TryGetValue(unit.EntityInfo, out list))
            {
                list = new LinkedList<BattleActor>();
                aiUnitMap.Add(unit.EntityInfo, list);
            }

            // The node is kept on the actor so Exit can unlink it without searching the list.
            unit.worldNode = list.AddLast(unit);
            if (unit.Hp != null)
                unit.Hp.Died += Unit_Died;

            // Listeners hear of the unit only after OnWorldEnter has run.
            unit.OnWorldEnter();

            if (AiUnitEnterWorld == null)
                return;

            AiUnitEnterWorld(unit);
        }
        /// <summary>
        /// The handler detaches itself on the first death; the unit stays in the world lists until
        /// Exit is called.
        /// </summary>
        private void Unit_Died(HpUnit hp)
        {
            hp.Died -= Unit_Died;

            if (AiUnitDied == null)
                return;
            AiUnitDied(hp.CachedActor);
        }
        public void Exit(BattleActor unit, bool supress_event = false)
        {
            // A closed world or null unit is ignored; a unit without worldNode still gets
            // OnWorldExit and the exit event.
            if (IsClosed || unit == null) return;

            if (unit.worldNode != null)
            {
                // Relies on unit.EntityInfo still mapping to the list Enter used; a missing key
                // makes the indexer throw KeyNotFoundException.
                aiUnitMap[unit.EntityInfo].Remove(unit.worldNode);
                unit.worldNode = null;
            }

            unit.OnWorldExit();

            if (!supress_event)
            {
                if (AiUnitExitWorld == null)
                    return;

                AiUnitExitWorld(unit);
            }
        }

        /// <summary>
        /// Distances come from transform.localPosition reduced to 2D and are compared squared: from
        /// pos (0, 0), monsters at (3, 4) and (1, 1) score 25 and 2, so the second wins. A nearest
        /// unit that is not a T gives null.
        /// </summary>
        public T GetNearestEnemy<T>(UnityEngine.Vector2 pos, Predicate<BattleActor> match) where T : BattleActor
        {

            // With one monster it is returned directly when it passes match, without using the
            // buffer.
            if (cachedMonsterUnits.Count == 0)
                return null;
            else if (cachedMonsterUnits.Count == 1)
                return (match == null || match(cachedMonsterUnits.First.Value)) ? cachedMonsterUnits.First.Value as T : null;

            // Growing capacity up front, with four spare, keeps the Adds below from reallocating.
            if (distanceBuffer.Capacity < cachedMonsterUnits.Count)
                distanceBuffer.Capacity = cachedMonsterUnits.Count + 4;

            // The lease is disposed on every exit from this block, including the early returns.
            using (var lease = distanceBuffer.MakeAutoReleaseLightPoolItems())
            {
                {
                    int count = cachedMonsterUnits.Count;
                    var node = cachedMonsterUnits.First;
                    for (int i = 0; i < count; i++, node = node.Next)
                    {
                        var item = node.Value;

                        if (match != null && !match(item))
                            continue;

                        var info = CacheManager.Shared.ClaimLightPoolItem<DistanceInfo>();
                        info.sqDistance = ((UnityEngine.Vector2)item.transform.localPosition - pos).sqrMagnitude;
                        info.target = item;

                        distanceBuffer.Add(info);
                    }
                }



                // No candidates gives null; a single one skips the sort.
                if (distanceBuffer.Count == 0)
                    return null;
                else if (distanceBuffer.Count == 1)
                    return distanceBuffer[0].target as T;

                distanceBuffer.Sort(DistanceInfo.CompareDistance);

                return distanceBuffer[0].target as T;
            }
        }

        /// <summary>
        /// Keeps units of type T that pass match, lie within radius and have no terrain between
        /// them and pos. Radius 3 gives a squared limit of 9: an offset of (2, 2) scores 8 and is
        /// kept, (3, 1) scores 10 and is not. sorted_result is appended to, not cleared, nearest
        /// first.
        /// </summary>
        public T GetRangedSightNearestEnemy<T>(UnityEngine.Vector2 pos, float radius, Predicate<T> match, List<T> sorted_result = null) where T : BattleActor
        {
            if (distanceBuffer.Capacity < cachedMonsterUnits.Count)
                distanceBuffer.Capacity = cachedMonsterUnits.Count + 4;

            float sqradius = radius * radius;

            using (var lease = distanceBuffer.MakeAutoReleaseLightPoolItems())
            {
                {
                    var node = cachedMonsterUnits.First;
                    while (node != null)
                    {
                        var item = node.Value as T;
                        if (item == null || (match != null && !match(item)))
                        {
                            node = node.Next;
                            continue;
                        }

                        // This query measures from WorldPosition2D, unlike GetNearestEnemy's
                        // localPosition.
                        float sqdist = (item.WorldPosition2D - pos).sqrMagnitude;

                        if (sqdist <= sqradius &&
                            item.Hp.TestNoTerrainBetween(pos))
                        {
                            var info = CacheManager.Shared.ClaimLightPoolItem<DistanceInfo>();
                            info.sqDistance = sqdist;
                            info.target = item;
                            distanceBuffer.Add(info);
                        }

                        node = node.Next;
                    }
                }
                if (distanceBuffer.Count == 0)
                    return null;

                distanceBuffer.Sort(DistanceInfo.CompareDistance);

                if (sorted_result != null)
                {
                    int count = distanceBuffer.Count;
                    for (int i = 0; i < count; i++)
                    {
                        sorted_result.Add(distanceBuffer[i].target as T);
                    }
                }

                return distanceBuffer[0].target as T;
            }
        }

        /// <summary>
        /// Picks the monster whose body center lies at the smallest angle from dir, within
        /// limit_error degrees. With dir (1, 0) and a center at pos + (1, 1) the angle is 45: a
        /// limit of 30 rejects it, 60 accepts it and sets corrected_dir to about (0.707, 0.707).
        /// With no match corrected_dir stays dir.
        /// </summary>
        public T GetMostSimilarDirectionMonster<T>(UnityEngine.Vector2 pos, UnityEngine.Vector2 dir, float limit_error, out UnityEngine.Vector2 corrected_dir) where T : BattleActor
        {
            corrected_dir = dir;

            if (cachedMonsterUnits.Count == 0)
                return null;

            // The first call warms the DirectionInfo pool with 32 records.
            if(!CacheManager.Shared.ExistLightPool<DirectionInfo>())
            {
                CacheManager.Shared.WarmUpLightPool<DirectionInfo>(32, 
                    (count, result)=> 
                    {
                        for (int i = 0; i < count; i++)
                        {
                            result.Add(new DirectionInfo());
                        }
                    }, null);
            }

            if (directionBuffer.Capacity < cachedMonsterUnits.Count)
                directionBuffer.Capacity = cachedMonsterUnits.Count + 4;


            using (var lease = directionBuffer.MakeAutoReleaseLightPoolItems())
            {
                {
                    var node = cachedMonsterUnits.First;
                    while (node != null)
                    {
                        var item = node.Value;

                        var to_target_dir = item.BodyCenterPosition - pos;
                        var normal = to_target_dir.normalized;

                        var error = UnityEngine.Vector2.Angle(dir, normal);

                        KyExtension.DLog(string.Format("sim-dir error:{0} / limit-e:{1} / edir:{2}", error, limit_error, normal.ToDegree()));
                        if (error <= limit_error)
                        {
                            var info = CacheManager.Shared.ClaimLightPoolItem<DirectionInfo>();
                            info.actor = item;
                            info.dir = normal;
                            info.error = error;
                            directionBuffer.Add(info);


                            KyExtension.DLog(string.Format("\tselected-dir error:{0} / dir:{1} / actor:{2}", error, normal, item.name));
                        }

                        node = node.Next;
                    }
                }
                if (directionBuffer.Count == 0)
                    return null;
                else if (directionBuffer.Count == 1)
                {
                    // A single candidate skips the sort but still corrects the direction.
                    corrected_dir = directionBuffer[0].dir;
                    return directionBuffer[0].actor as T;
                }

                // Ascending angle error, so index 0 is the closest match.
                directionBuffer.Sort((a, b)=> 
                {
                    if (a.error < b.error) return -1;
                    else if (a.error > b.error) return 1;
                    else return 0;
                });

                corrected_dir = directionBuffer[0].dir;
                return directionBuffer[0].actor as T;
            }
        }

        /// <summary>
        /// Returns null with no monsters; with several, GetRandom picks one, and a pick that is not
        /// a T gives null.
        /// </summary>
        public T GetAnyEnemy<T>() where T : BattleActor
        {
            if (cachedMonsterUnits.Count == 0)
                return null;
            else if (cachedMonsterUnits.Count == 1)
                return cachedMonsterUnits.First.Value as T;

            return cachedMonsterUnits.GetRandom() as T;
        }

        public void ForEach(Action<BattleActor> action)
        {
            foreach (var group in aiUnitMap.Values)
            {
                group.ForEach(action);
            }
        }

        public int MonsterCount { get { return cachedMonsterUnits.Count; } }

        public void ForEachAllMonster(Action<BattleActor> action)
        {
            // A foreach over LinkedList throws InvalidOperationException if action adds or removes
            // monsters, for example through Exit.
            foreach (var item in cachedMonsterUnits)
            {
                action(item);
            }
        }
    }
}
