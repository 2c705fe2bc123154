/*
 * Keeps equipped weapons' endurance and the shared weapon-switch UI slots in step, matching slot i
 * to equippedWeapons[i]. Init binds a HeroLiveModel, creates and initializes the WeaponSwitchUI,
 * resets each weapon's endurance, subscribes to its endurance-state changes and activates the
 * current weapon index. UpdateTime recovers endurance for ready or recovering slots and pushes
 * each weapon's endurance factor to its slot. The state-change handler moves slots between active,
 * break, ready and recover displays and tells PlayerHeroAi when the current weapon breaks or
 * recovers, while DecreaseEndurance charges the active weapon per attack.
 */
using System;
using UnityEngine.UI;

namespace Evnonex
{
	public class HeroWeaponEnduranceManager : IClosable
	{
		/// <summary>
		/// Global switch for recovery in UpdateTime; each weapon's EnableEnduranceRecover must also
		/// be true.
		/// </summary>
		public bool EnableRecover { get; set; } = true;

		public HeroLiveModel LiveModel { get; protected set; }

		public void Close()
		{
			MonoBehaviourSingleton<WeaponSwitchUI>.Destroy();
		}

		public bool IsInitialized { get; protected set; }
		public void Init(HeroLiveModel lmodel)
		{
			this.LiveModel = lmodel;

			var ui_wpswitchs = WeaponSwitchUI.GetOrCreate();
			ui_wpswitchs.Init(LiveModel);
			for (int i = 0, cnt = LiveModel.equippedWeapons.Count; i < cnt; i++)
			{
				var wp = LiveModel.equippedWeapons[i];
				wp.ResetEndurance();
				// Removing before adding keeps a repeated Init from registering the handler twice.
				wp.EnduranceState.Changed -= Handle_ChangedWeaponEnduranceState;
				wp.EnduranceState.Changed += Handle_ChangedWeaponEnduranceState;
			}

			// Set before SetActive; UpdateTime does nothing until this is true.
			this.IsInitialized = true;

			this.SetActive(this.LiveModel.currentWeaponIndex);
		}

		/// <summary>
		/// 현재 사용중인 무기 (극한치 등 상황 변화가 생기더라도 같은 무기를 유지함, null x)
		/// </summary>
		public WeaponLiveModel ActiveWeapon { get; protected set; }

		/// <summary>
		/// 현재 사용중인 슬롯 (null x)
		/// </summary>
		public WeaponSwitchSlotUI ActiveSlot { get; protected set; }

		/// <summary>
		/// 활성화될 슬롯을 지정한다.
		/// </summary>
		public void SetActive(int active_index)
		{
			var equippeds = this.LiveModel.equippedWeapons;
			var ui_switch = MonoBehaviourSingleton<WeaponSwitchUI>.Shared;

			// The same index selects the weapon and the slot, so both lists must align; an
			// out-of-range index throws.
			var newactive_wpmodel = equippeds[active_index];
			var newactive_wpslot = ui_switch.slots[active_index];

			for (int i = 0, icnt = ui_switch.slots.Length; i < icnt; i++)
			{
				var slot = ui_switch.slots[i];
				if (i == active_index) continue;

				// Other slots showing an active state drop to ready; empty, ready and recovering
				// slots are left as they are.
				switch (slot.State.Value)
				{
					case WeaponSwitchSlotUI.States.EMPTY:
						break;
					case WeaponSwitchSlotUI.States.ACTIVE_NORMAL:
					case WeaponSwitchSlotUI.States.ACTIVE_BREAK:
						slot.SetReady();
						break;
					case WeaponSwitchSlotUI.States.READY:
						break;
					case WeaponSwitchSlotUI.States.RECOVER:
						break;
					default:
						break;
				}
			}

			// The chosen slot shows active with its endurance factor, or broken; any other
			// endurance state leaves the slot unchanged.
			switch (newactive_wpmodel.EnduranceState.Value)
			{
				case WeaponEnduranceStates.NORMAL:
					newactive_wpslot.SetActive(newactive_wpmodel.EnduranceFactor);
					break;
				case WeaponEnduranceStates.BREAK:
					newactive_wpslot.SetBreak();
					break;
			}

			this.ActiveWeapon = newactive_wpmodel;
			this.ActiveSlot = newactive_wpslot;
		}


		public void UpdateTime(float delta)
		{
			if (!this.IsInitialized) return;

			var equippeds = this.LiveModel.equippedWeapons;

			var ui_switch = MonoBehaviourSingleton<WeaponSwitchUI>.Shared;
			// Stops once Close has destroyed the shared UI.
			if (ui_switch == null) return;
			for (int i = 0, icnt = ui_switch.slots.Length; i < icnt; i++)
			{
				var slot = ui_switch.slots[i];
				if (slot.State.Value == WeaponSwitchSlotUI.States.EMPTY) continue;

				var wpmodel = equippeds[i];
				switch (slot.State.Value)
				{
					case WeaponSwitchSlotUI.States.ACTIVE_NORMAL:
					case WeaponSwitchSlotUI.States.ACTIVE_BREAK:

						break;
					case WeaponSwitchSlotUI.States.READY:
					case WeaponSwitchSlotUI.States.RECOVER:
						if (this.EnableRecover && wpmodel.EnableEnduranceRecover.Value)
							wpmodel.CurrentEndurance += this.LiveModel.WeaponRepairPerSec * UnityEngine.Time.deltaTime;
						break;
					default:
						break;
				}

				// Updated for every non-empty slot, active ones included, each call.
				slot.targetEnduraceFactor = wpmodel.EnduranceFactor;
			}

		}

		private void Handle_ChangedWeaponEnduranceState(WeaponLiveModel wp_lmodel, WeaponEnduranceStates oldvalue, WeaponEnduranceStates newvalue)
		{
			int wp_index = this.LiveModel.equippedWeapons.IndexOf(wp_lmodel);
			// An endurance change from a weapon not in the equipped list throws.
			if (wp_index < 0) throw new Exception();

			var wslot = MonoBehaviourSingleton<WeaponSwitchUI>.Shared.slots[wp_index];
			if (wslot.State.Value == WeaponSwitchSlotUI.States.EMPTY) return;

			// The AI hears about breaks and recoveries only for the weapon at currentWeaponIndex.
			bool active_wp = wp_index == this.LiveModel.currentWeaponIndex;
			Evnonex.AiHero.PlayerHeroAi playerai = Evnonex.AiHero.PlayerHeroAi.Shared;
			switch (newvalue)
			{
				case WeaponEnduranceStates.NORMAL:
					// Recovered weapons refresh an active slot or return a recovering slot to
					// ready.
					switch (wslot.State.Value)
					{
						case WeaponSwitchSlotUI.States.ACTIVE_NORMAL:
						case WeaponSwitchSlotUI.States.ACTIVE_BREAK:
							wslot.SetActive(wp_lmodel.EnduranceFactor);
							break;
						case WeaponSwitchSlotUI.States.READY:
							break;
						case WeaponSwitchSlotUI.States.RECOVER:
							wslot.SetReady();
							break;
						default:
							break;
					}

					if (playerai != null)
					{
						if (active_wp)
							playerai.OnWeaponRecovered();
					}

					break;
				case WeaponEnduranceStates.BREAK:
					// Broken weapons show break if active, otherwise switch to the recover display
					// with the current factor.
					switch (wslot.State.Value)
					{
						case WeaponSwitchSlotUI.States.ACTIVE_NORMAL:
						case WeaponSwitchSlotUI.States.ACTIVE_BREAK:
							wslot.SetBreak();
							break;
						case WeaponSwitchSlotUI.States.READY:
						case WeaponSwitchSlotUI.States.RECOVER:
							wslot.SetRecover(wp_lmodel.EnduranceFactor);
							break;
					}

					if (playerai != null)
					{
						if (active_wp)
							playerai.OnWeaponBroken();
					}

					break;
			}
		}

		/// <summary>
		/// 무기 공격시 내구도 감소
		/// </summary>
		public void DecreaseEndurance()
		{
			if (this.ActiveWeapon == null) return;
			
			// Cost is weaponReduceEndurancePerAttack times the weapon's enduranceReduceScale: 2
			// with scale 0.5 removes 1 per attack.
			this.ActiveWeapon.CurrentEndurance -= Config.settings.weaponReduceEndurancePerAttack * this.ActiveWeapon.Arts.enduranceReduceScale;
			KyExtension.DWarning($"[WP.REDUCE] {Config.settings.weaponReduceEndurancePerAttack * this.ActiveWeapon.Arts.enduranceReduceScale}");
		}
	}
}
