/*
 * Detects battle entities touching the sensor's collider and answers queries about them. Each
 * FixedUpdate empties detectedTargets and marks it stale. The first query after that runs
 * Retarget, which reads physics contacts, filters them through ValidateTarget and fills the list,
 * so all queries within one physics step share one snapshot. GetNearest and GetSightNearest choose
 * targets from that list by distance, and GetSightNearest also requires that no terrain lies in
 * between. Init and Clear switch the rigidbody's simulation on and off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evnonex;

namespace Evnonex
{
	[RequireComponent(typeof(Rigidbody2D))]
	public class TargetSensor : ClosableMonoBehaviour, IGameObjectDestroyable
    {
        [SerializeField]
        public string sensorKey;
        [HideInInspector]
        public int cachedSensorKeyHash; //animator param에 의해서 결정됨. string을 바로 쓰는게 아니라..

		[HideInInspector]
		public Rigidbody2D cachedRbody2D;

		[SerializeField]
		[Sirenix.OdinInspector.ShowInInspector]
		public BattleEntityInfo detectMask;

		Collider2D cachedCollider;

		public Predicate<TargetSensor, BattleEntity> validateTargetFunc;
        #region Unity Event
        protected override void Awake()
        {
			base.Awake();

			if (sensorKey.IsNullOrEmpty())
			{
				sensorKey = CommonConsts.kDEFAULT;
				cachedSensorKeyHash = CommonConsts.kDEFAULT_HASH;
			}
            else
                cachedSensorKeyHash = sensorKey.AnimatorHash();

			cachedRbody2D = GetComponent< Rigidbody2D>();
			// Contacts are read from the first Collider2D found on this object or its children.
			cachedCollider = GetComponentInChildren<Collider2D>();
		}

        protected virtual void Start()
        {
            Init();
        }

		public virtual void Init()
		{
            // The body runs only while IsInitialized is unset. Start also calls Init, so an
            // earlier call, such as one made by Run, is not repeated.
            if (IsInitialized)
                return;

            ClearTargets();
			cachedRbody2D.simulated = true;
            IsInitialized = true;
		}

		public virtual void Clear()
		{
			if (cachedRbody2D != null)
				cachedRbody2D.simulated = false;
			ClearTargets();
		}

		void OnDisable()
		{
            Clear();
        }

        protected override void DoClose()
        {
            sensorKey = null;
            // After this detectedTargets is null, which is why ClearTargets checks for null.
            detectedTargets = null;
            validateTargetFunc = null;
            cachedRbody2D = null;
        }
        #endregion

        public List<HpUnitTargetInfo> detectedTargets = new List<HpUnitTargetInfo>(16);

        private bool shouldRetarget = true;
		protected virtual void FixedUpdate()
		{
            // Targets are dropped on every physics step but rebuilt only when something queries
            // them, so steps without queries do no contact lookup.
            ClearTargets();

            shouldRetarget = true;
		}

		void ClearTargets()
		{
			if (detectedTargets == null)
				return;

			detectedTargets.Clear();
		}

		public bool HasTarget
        {
            get
            {
                Retarget();
                return detectedTargets.Count > 0;
            }
        }

        public BattleEntity AnyTarget
        {
            get
            {
                Retarget();
                if (detectedTargets.Count > 0)
                    return detectedTargets[0].unit;
                return null;
            }
        }

		public HpUnitTargetInfo AnyTargetInfo
		{
			get
			{
				Retarget();
				if (detectedTargets.Count > 0)
					return detectedTargets[0];
				return default;
			}
		}

		void Retarget()
        {
            if (!shouldRetarget)
                return;
            shouldRetarget = false;

			var colliderBuffer = CacheManager.Shared.ClaimLightPoolItem<Collider2D[]>();
			// GetContacts stores at most as many colliders as the pooled array holds. An entity
			// with several touching colliders is added once per collider.
			int cnt = Physics2D.GetContacts(this.cachedCollider, colliderBuffer);

            for (int i = 0; i < cnt; ++i)
            {
                var collider = colliderBuffer[i];
                var target = collider.GetEntity();
                if (ValidateTarget(target))
                {
                    var targetinfo = new HpUnitTargetInfo()
                    {
                        unit = target,
                        collider = collider,
                        position = target.GetTargetingPosition()
                    };
                    detectedTargets.Add(targetinfo);
                }
            }
            // Used slots are cleared so the pooled array keeps no collider references.
            if (cnt > 0)
			    Array.Clear(colliderBuffer, 0, cnt);
			CacheManager.Shared.ReleaseLightPoolItem(colliderBuffer);
		}

        protected virtual bool ValidateTarget(BattleEntity target)
        {
			if (target == null)
				return false;

			// 단어대로 해석하면, target에게 mask에 들어있지 않은 target 을 무시하라.. 지만 이건 target에서 하는 일이 아닌가..?
			if (!detectMask.IsMatch(target.entityInfo))
				return false;

			// 유닛타겟만 커스터마이즈 함수를 호출한다. mask와 달리 이건 target 정보에 속하지 않는다.
			if (validateTargetFunc != null && !validateTargetFunc(this, target))
                return false;

            return true;
        }

        /// <summary>주의: 이 리스트는 매번 주어진 리스트에 추가되기만 함. 컬렉숀을 초기화 어차피 상위 클라이언트가 정리함.</summary>
        public int GetNearest(int limit_count, List<HpUnitTargetInfo> result)
        {
            Retarget();

            if (detectedTargets.Count == 0)
                return 0;

            // When there are no more targets than the limit, all of them are appended unsorted.
            if (detectedTargets.Count <= limit_count)
            {
                result.AddRange(detectedTargets);
                return detectedTargets.Count;
            }

            var buffer = CacheManager.Shared.ClaimLightPoolItem<List<HpUnitTargetInfo>>();
            buffer.AddRange(detectedTargets);

            // Distances here are measured between local positions, not world positions.
            var origin = (Vector2)this.transform.localPosition;
            buffer.Sort((HpUnitTargetInfo a, HpUnitTargetInfo b) =>
            {
                float sqa = ((Vector2)a.unit.transform.localPosition - origin).sqrMagnitude;
                float sqb = ((Vector2)b.unit.transform.localPosition - origin).sqrMagnitude;
                if (sqa < sqb)
                    return -1;
                if (sqa > sqb)
                    return 1;
                return 0;
            });

			// Example: with 5 targets and a limit of 2, all 5 are sorted in the pooled copy,
			// result grows once to hold 2 more, and the 2 nearest are appended before returning 2.
			if (result.Capacity < limit_count + result.Count)
				result.Capacity = limit_count + result.Count;
			for (int i = 0; i < limit_count; ++i)
            {
                result.Add(buffer[i]);
            }

            CacheManager.Shared.ReleaseLightPoolItem(buffer);
            return limit_count;
        }

        void SetNullInvalidTarget()
        {
            for (int i = 0, imax = detectedTargets.Count; i < imax; ++i)
			{
				var target = detectedTargets[i];
                // Invalid entries are cleared and written back at the same index, so the list
                // keeps its length and the sort below can push null units to the end.
                if (target.IsInvalid)
				{
					target.Clear();
                    detectedTargets[i] = target;
				}
			}
		}
		public HpUnitTargetInfo GetNearest(Vector2 pos)
        {
            Retarget();
            if (detectedTargets.Count == 0)
                return default;

            // A single valid target is returned directly; a single invalid one falls through to
            // the general path.
            if (detectedTargets.Count == 1)
            {
                var nearest = detectedTargets[0];
                if (nearest.unit.IsValidTarget(true))
                    return detectedTargets[0];
            } 
            SetNullInvalidTarget();
			// detectedTargets itself is reordered nearest first by world distance, so later
			// AnyTarget calls in the same step see that order. If every entry is invalid, the
			// entry returned is a cleared one.
			detectedTargets.Sort((HpUnitTargetInfo a, HpUnitTargetInfo b) =>
            {
                if ((a.unit == null) && (b.unit == null))
                    return 0;
                if ((a.unit == null))
                    return 1;
                if ((b.unit == null))
                    return -1;
				float sqa = ((Vector2)a.unit.WorldPosition2D - pos).sqrMagnitude;
				float sqb = ((Vector2)b.unit.WorldPosition2D - pos).sqrMagnitude;
				if (sqa < sqb)
					return -1;
				if (sqa > sqb)
					return 1;
				return 0;
			});
            return detectedTargets[0];
		}

        public static void Pooling()
        {
        }
        /// <summary>
        /// Built on first use and then shared by every instance as the default comparer.
        /// </summary>
        static Comparison<DistanceInfo> cachedCompareDist;

        List<DistanceInfo> distanceBuffer = new List<DistanceInfo>();

        public BattleEntity GetSightNearest<T>(Vector2 pos, Predicate<BattleEntity> match = null, List<T> sorted_result = null, Comparison<DistanceInfo> compare = null, ValueReturnAction<DistanceInfo, T> converter = null) where T:class
        {
            Retarget();
            if (detectedTargets.Count == 0)
                return null;

            // The reused buffer grows with 4 spare slots when the target count exceeds its
            // capacity.
            if (distanceBuffer.Capacity < detectedTargets.Count)
                distanceBuffer.Capacity = detectedTargets.Count + 4;
            // The using block disposes the wrapper on every exit path, including the early return
            // below.
            using (var tempList = distanceBuffer.MakeAutoReleaseLightPoolItems())
            {
				for (int i = 0, imax = detectedTargets.Count; i < imax; ++i)
				{
                    var target = detectedTargets[i].unit;
					// A target counts only if it is valid, accepted by match when one is given,
					// and not blocked by terrain from pos.
					if (!target.IsValidTarget(false) || match != null && !match(target))
						continue;

					// dist
					if (target.TestNoTerrainBetween(pos))
                    {
						float sqDist;
						sqDist = (target.WorldPosition2D - pos).sqrMagnitude;
						var item = CacheManager.Shared.ClaimLightPoolItem< DistanceInfo>();
						item.sqDistance = sqDist;
						item.target = target;
						distanceBuffer.Add(item);
					}
				}
				if (distanceBuffer.Count == 0)
					return null;

				// A comparer passed by the caller takes precedence over the cached
				// DistanceInfo.CompareDistance.
				distanceBuffer.Sort(compare ?? cachedCompareDist ?? (cachedCompareDist = DistanceInfo.CompareDistance));

				if (sorted_result != null)
				{
					// Without a converter each target is cast with as, so targets that are not a T
					// are added as null.
					if (converter != null)
						sorted_result.AddRangeConvert(distanceBuffer, converter);
					else
					{
						for (int i = 0, imax = distanceBuffer.Count; i < imax; ++i)
						{
							sorted_result.Add(distanceBuffer[i].target as T);
						}
					}
				}
				// The first entry after sorting is returned, in whatever order the comparer
				// produced.
				return distanceBuffer[0].target as BattleEntity;
			}
        }

		GameObject IGameObjectDestroyable.gameObject => this.gameObject;
	}
}
