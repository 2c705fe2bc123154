/*
 * Shared battle utilities: a small pool of raycast hit buffers, tables mapping condition types and
 * grades to effect paths and critical rates, builders that turn damage models into claimed Damage
 * objects, and setup for spawned hit objects. Pooling must run before any raycast helper, because
 * ClaimRaycastBuffer and ReleaseRaycastBuffer use casthitPool directly. HitDelegateInfo carries a
 * side, a hit mask, a direction and its own copy of a Damage.
 */
namespace Evnonex {
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public static class BattleHelper {
		private const int kRAYCAST_BUFFER_POOL_COUNT = 2;
		private const int kRAYCAST_BUFFER_SIZE = 16;
		/// <summary>
		/// Holds idle buffers. Release enqueues every buffer, including freshly allocated ones, so
		/// the queue can grow past the initial two.
		/// </summary>
		private static Queue<RaycastHit2D[]> casthitPool;
		public static void Pooling() {
			casthitPool = new Queue<RaycastHit2D[]>(kRAYCAST_BUFFER_POOL_COUNT);
			for ( int i = 0; i < kRAYCAST_BUFFER_POOL_COUNT; i++ ) {
				casthitPool.Enqueue( new RaycastHit2D[ kRAYCAST_BUFFER_SIZE ] );
			}
		}
		public static AssetPath GetDefaultFxOnHit() {
			return Config.settings.damageFxMap[ DamageTypes.PHYSICAL ];
		}
		public static string GetConditionDamageHitFxPath(this ConditionTypes type) {
			switch (type) {
				case ConditionTypes.POISON:
					return "Fx/poison-hit+fx";

				case ConditionTypes.PARALYSIS:
					return "Fx/paralysis-hit+fx";

				case ConditionTypes.BURN:
					return "Fx/burn-hit+fx";

				case ConditionTypes.BLEED:
					return "Fx/bleed-hit+fx";

				case ConditionTypes.NULL:
				default:
					return null;
			}
		}
		public static string GetConditionDamageApplyFxPath(this ConditionTypes type) {
			switch (type) {
				case ConditionTypes.POISON:
					return "Fx/poison-apply+fx";

				case ConditionTypes.PARALYSIS:
					return "Fx/paralysis-apply+fx";

				case ConditionTypes.BURN:
					return "Fx/burn-apply+fx";

				case ConditionTypes.BLEED:
					return "Fx/bleed-apply+fx";

				case ConditionTypes.NULL:
				default:
					return null;
			}
		}
		/// <summary>
		/// Example: grade A returns 0.1, S returns 0.2, and any grade not listed returns 0.
		/// </summary>
		public static float GetCriticalRate(this GeneralGrades g) {
			switch (g) {
				case GeneralGrades.D:
					return 0.03f;

				case GeneralGrades.C:
					return 0.05f;

				case GeneralGrades.B:
					return 0.07f;

				case GeneralGrades.A:
					return 0.1f;

				case GeneralGrades.S:
					return 0.2f;

				default:
					return 0f;
			}
		}
		public static RaycastHit2D[] ClaimRaycastBuffer() {
			if (casthitPool.Count > 0) {
				return casthitPool.Dequeue();
			}
			return new RaycastHit2D[ kRAYCAST_BUFFER_SIZE ];
		}
		public static void ReleaseRaycastBuffer(RaycastHit2D[] buffer) {
			casthitPool.Enqueue(buffer);
		}
		public static HpUnit RaycastUnitUnordered(Vector2 origin, Vector2 dir, float length, BattleEntityInfo mask) {
			HpUnit result = null;

			var buffer = ClaimRaycastBuffer();
			// At most kRAYCAST_BUFFER_SIZE (16) hits are written, so further hits along the ray
			// are not seen.
			var count  = Physics2D.RaycastNonAlloc(origin, dir, buffer, length, CommonConsts.kLAYERMASK_BATTLE_UNIT);

			for (int i = 0; i < count; i++) {
				var hit = buffer[ i ];
				var hu = hit.collider.GetHpUnit();
				if ( hu == null ) {
					continue;
				}
				// Returns the first collider in buffer order that has an HpUnit matching mask, or
				// null when none does.
				if ( hu.entityInfo.IsMatch(mask) ) {
					result = hu;
					break;
				}
			}

			ReleaseRaycastBuffer(buffer);
			return result;
		}
		public static Damage BuildDamage(this DamageModel model, BattleActor attacker, Damage d = null) {
			// A Damage passed in is reused as it is, so condition damages are appended to any it
			// already holds.
			d ??= Damage.Claim();
			d.Attacker = attacker;
			d.type     = model.type;
			// Example: AttackPower 40 with scale 1.5 gives amount 60.
			d.amount   = attacker.LiveModel.AttackPower * model.scale;
			if ( model.conditionTypes != ConditionTypes.NULL ) {
				d.conditionDamages.Add(
					new ConditionDamageData {
						type   = model.conditionTypes,
						amount = model.conditionAmount,
					}
				);
			}
			d.multiHitDelays = model.multiHitDelays?.Clone();
			d.multiHitCount = model.multiHitCount;
			return d;
		}
		public static Damage DevTestBuildDamage(BattleActor attacker, bool slow, bool shake) {
			var d = Damage.Claim() ?? new Damage();
			d.Attacker = attacker;
			d.type     = DamageTypes.PHYSICAL;
			d.amount   = attacker.LiveModel.AttackPower;
			if ( slow || shake ) {
				d.AddEffect( WorldEffect.Claim( slow, shake ) );
			}
			return d;
		}
		public static T SpawnHit<T>(BattleActor performer, AssetPath path, Vector2 dir, bool attach, BattleEntityFlags entity_flags) where T : Component {
			// Attached hits follow the performer's transform; detached ones are placed under the
			// stage projectile node.
			var hit = path.NewNow<T>( attach ? performer.transform : Stage.Shared.NodeProjectile );
			var nrb = hit.GetComponent<INoRotation>();
			// Objects marked INoRotation are only flipped toward dir instead of being rotated to
			// it.
			if ( nrb == null ) {
				hit.transform.SetRotation2D(dir);
			} else {
				hit.transform.SetFlip2D(dir);
			}
			if ( hit.GetComponent<IScaleOwner>() is {} scale ) {
				scale.UpdateScaleNow();
			}
			if ( hit.GetComponent<ActorScaleApplier>() is {} asa ) {
				asa.SetPerformer(performer);
			}
			// The prefab must already carry a BattleEntity, because it is fetched here rather than
			// added as in SetupHitObject.
			var bu = hit.GetComponent<BattleEntity>();
			bu.entityInfo.Set( performer.EntityInfo.side, entity_flags );
			return hit;
		}
		public static void SetupHitObject(this IHitObject obj , BattleSideFlags side, BattleEntityFlags entity, Vector2 dir) {
			// obj must be a Component; its side and entity flags go on a BattleEntity that is
			// added if missing.
			var a = obj as Component;
			var nrb = a.GetComponent<INoRotation>();
			if ( nrb == null ) {
				a.transform.SetRotation2D(dir);
			} else {
				a.transform.SetFlip2D(dir);
			}
			if ( a.GetComponent<IScaleOwner>() is {} scale ) {
				scale.UpdateScaleNow();
			}

			var bu = a.gameObject.GetOrAddComponent<BattleEntity>();
			bu.entityInfo.Set( side, entity );
		}
		public static void LookHitTarget(this BattleActor actor, HpUnit target, Vector2 hitpos) {
			// Faces the target while it is still a valid target, and the hit point otherwise.
			var p = target.IsValidTarget() ? target.WorldPosition2D : hitpos;
			actor.Look( (p - actor.WorldPosition2D).normalized, force_look: true);
		}
		/// <summary>
		/// Clones the damage so the returned info owns a separate copy, which its Damage setter or
		/// Close can release without touching the caller's.
		/// </summary>
		public static HitDelegateInfo CreateHitInfo(this BattleActor actor, Damage damage) {
			return new HitDelegateInfo {
				side = actor.EntityInfo.side,
				hitmask =  actor.DamageableEntityMask,
				direction = actor.LookDirection,
				Damage    = damage.Clone(),
			};
		}
	}
	public class HitDelegateInfo : IClosable, ICloneable {
		public Vector2 direction;
		public BattleSideFlags side;
		public BattleEntityInfo hitmask;

		Damage damage;
		public Damage Damage {
			get { return damage; }
			// Releases the held Damage before storing the new one, so assigning null, as Close
			// does, releases it.
			set {
				if ( damage != null ) {
					Damage.Release(ref damage);
				}
				damage = value;
			}
		}
		public void Close() {
			Damage = null;
		}
		public object Clone() {
			var v = new HitDelegateInfo();
			v.CopyFrom(this);
			return v;
		}
		public void CopyFrom(HitDelegateInfo src) {
			side      = src.side;
			hitmask     = src.hitmask;
			direction = src.direction;
			// Clones the source Damage so two infos never share one instance that either could
			// release.
			Damage     = src.Damage?.Clone();
		}
	}
}
