/*
 * Keeps a weapon actor's active buffs and applies their stat effects to the hero's live model.
 * Awake registers it as the actor's buff owner. Init waits for the actor to finish initialising,
 * hooks its damage event and starts a per-frame scheduler loop. AddBuff activates a buff and
 * returns a handle, and the loop removes buffs that are invalidated or past their time. A dirty
 * flag limits copying stat totals into HP and stamina to frames after a change. The remaining
 * methods pass damage, created-damage and guard events to buffs that implement the matching
 * interfaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityAsync;
using UnityEngine;

namespace Evnonex
{
	public class HeroBuffOwner : MonoBehaviour, IBuffOwner {

		public bool IsInitialized { get; protected set; }

		private WeaponActor wactor;
		private Scheduler.UpdateHandle handleUpdate;
		LinkedList<BuffContext> buffs = new LinkedList<BuffContext> ();

		void Awake()
		{
			wactor = GetComponent<WeaponActor> ();
			wactor.BuffOwner = this;
		}

		void Start()
		{
			Init ();
		}

		/// <summary>
		/// This is async void, so Start does not wait for it; IsInitialized stays false until the
		/// actor is ready.
		/// </summary>
		async void Init()
		{
			if (IsInitialized) return;
			if (!wactor.IsInitialized) {
				await Await.Until (() => wactor != null && wactor.IsInitialized);
			}

			// Unsubscribing first keeps the handler from being attached twice.
			wactor.Hp.DamagedWithHit -= Handle_Damaged;
			wactor.Hp.DamagedWithHit += Handle_Damaged;
			CO_Update ().StartSchedulerUpdate (ref handleUpdate);
			IsInitialized = true;
		}

		void OnDestroy()
		{
			// Failures here, such as the actor or its Hp already being gone at destroy time, are
			// ignored.
			try{
				wactor.Hp.DamagedWithHit -= Handle_Damaged;
			}
			catch (Exception) {}
			handleUpdate.Invalidate ();
			IsInitialized = false;
			wactor = null;
		}
		bool isDirty;

		/// <summary>
		/// Adds the buff.
		/// </summary>
		/// <returns>부프 제거용 핸들러. 핸들러.isValid==False면 버프 사용 못함</returns>
		/// <param name="b">버프</param>
		public BuffHandle AddBuff (IBuff b)
		{
			// A buff with a UniqueId replaces earlier buffs sharing that id; buffs with a null id
			// can stack.
			if (b.UniqueId != null)
				RemoveOldBuff (b.UniqueId);

			b.owner = wactor;
			BuffContext context;
			// A buff expires at Time.time plus Duration, e.g. added at 10 s with Duration 5 it is
			// removed on the first update at or after 15 s, unless it is passive.
			context = new BuffContext () {
				handle = new InternalBuffHandle (),
				buff = b,
				invalidTime = Time.time + b.Duration
			};
			buffs.AddLast (context);
			var model = wactor.HeroLiveModel;
			// Activation edits the live stat values in place through the ref.
			b.HandleActivate (ref model.LiveStatValue);
			isDirty = true;
			return new BuffHandle { internalHandle = context.handle };
		}

		void RemoveOldBuff (string uid)
		{
			var model = wactor.HeroLiveModel;
			for (var node = buffs.First; node != null;) {
				var next = node.Next;
				BuffContext c = node.Value;
				if (c.buff.UniqueId == uid) {
					c.buff.Invalidate ();
					c.buff.HandleDeactivate (ref model.LiveStatValue);
					buffs.Remove (node);
					isDirty = true;
				}
				node = next;
			}
		}

		IEnumerator CO_Update()
		{
			while (true) {
				var lmodel = wactor.HeroLiveModel;
				var node = buffs.First;
				while (node != null) {
					var next = node.Next;
					BuffContext c = node.Value;
					// A buff is removed if its handle was invalidated, the buff invalidated
					// itself, or a non-passive buff reached its end time.
					if (c.IsInvalid || c.buff.IsInvalid || (!c.buff.IsPassive () && Time.time >= c.invalidTime)) {
						c.buff.Invalidate ();
						c.buff?.HandleDeactivate (ref lmodel.LiveStatValue);
						buffs.Remove (node);
						isDirty = true;
					}
					node = next;
				}
				// 버프 제거가 있든 추가가 있든상관없이 Dirty에 따라 갱신
				UpdateActorStats ();
				yield return null;
			}
		}

		/// <summary>
		/// Stamina regen base is recomputed from the final stamina max before HP max and the
		/// stamina values are copied to the actor.
		/// </summary>
		void UpdateActorStats()
		{
			if (!isDirty)
				return;
			isDirty = false;
			var lmodel = wactor.HeroLiveModel;
			lmodel.LiveStatValue.staminaRegen.Base = HeroLiveModel.GetBaseStaminaRegen (lmodel.LiveStatValue.staminaMax.Final);
			wactor.Hp.HpMax = lmodel.LiveStatValue.hpMax.Final;
			wactor.Stamina.max.Base = lmodel.LiveStatValue.staminaMax.Final;
			wactor.Stamina.regen.Base = lmodel.LiveStatValue.staminaRegen.Final;
		}

		void Handle_Damaged (HpUnit attacker, HitContext hit)
		{
			buffs.ForEach ((c) => { (c.buff as IOnDamagedBuff)?.OnDamaged (attacker, hit); });
		}

		public void OnWeaponDamageCreated (Damage d)
		{
			// IOnWeaponDamageCreateBuff
			buffs.ForEach ((c) => { (c.buff as IOnWeaponDamageCreateBuff)?.OnDamageCreated (d); });
		}

		public void OnGuardDamage (ref float damage)
		{
			// Each guard filter receives the damage as already changed by the filters before it,
			// in the order the buffs were added.
			for (var node = buffs.First; node != null; node = node.Next) {
				var filter = node.Value.buff as IGuardDamageFilter;
				if (filter == null) continue;
				filter.OnGuardDamage (ref damage);
			}
		}
	}
}
