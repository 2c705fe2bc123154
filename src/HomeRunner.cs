/*
 * Runs the home scene. On Start it shows the title, waits until BattleStage is ready, subscribes
 * to raid hero key changes and starts a per-frame loop and a regen loop. The home playlist starts
 * when the title animation finishes. Every 0.7 unscaled seconds the regen loop adds skill gauge
 * and restores hero HP and SP. A raid hero key change spawns the hero and battle servants again.
 * DoClose invalidates the update and regen handles and unsubscribes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Evnonex.AiHero;

namespace Evnonex
{
	public class HomeRunner : MonoBehaviourSingleton<HomeRunner>
	{
		public GameObject			goTitle;
		public Transform			nodeRespawn;

		Scheduler.UpdateHandle				handleUpdate;
		Scheduler.UpdateHandle				handleRegen;
		Scheduler.UpdateHandle				handleRespawn;

		// Use this for initialization
		async void Start()
		{
			goTitle.SetActive(true);

			// Everything below touches BattleStage or game data, so it waits for the stage first.
			await UnityAsync.Await.Until(() => BattleStage.IsReady);

			// Removing first keeps the handler subscribed once.
			VKGameSystem.Shared.DidRaidActiveHeroInstanceKeyChanged -= UserData_DidRaidActiveHeroInstanceKeyChanged;
			VKGameSystem.Shared.DidRaidActiveHeroInstanceKeyChanged += UserData_DidRaidActiveHeroInstanceKeyChanged;

			CO_Update().StartSchedulerUpdate(ref handleUpdate);
			CO_RegenStat().StartSchedulerUpdate(ref handleRegen);

			var animator = goTitle.GetComponentInChildren<AnimatorHelper>();
			animator.Finished += Handle_TitleFinished;

			var user_data = VKGameSystem.Shared.userData;

			// The rating request is tried at run counts 10, 20, 30 and so on; count 9 fails the
			// modulo test and 0 fails the first test. Any exception from the store review calls is
			// ignored.
			if(user_data.battleRunCount > 8
				&& (user_data.battleRunCount % 10 == 0)) {
				try {
					if(!EasyMobile.StoreReview.IsRatingRequestDisabled() && EasyMobile.StoreReview.GetThisYearRemainingRequests() > 0) {
						EasyMobile.StoreReview.RequestRating();
					}
				}
				catch(System.Exception){
				}
			}
		}

		void Handle_TitleFinished(AnimationEvent e)
		{
			MasterAudio.FadePlaylistToVolume(1, 0);
			MasterAudio.StartPlaylist("home");
		}

		protected override void DoClose()
		{
			handleUpdate.Invalidate();
			handleRegen.Invalidate();

			VKGameSystem.Shared.DidRaidActiveHeroInstanceKeyChanged -= UserData_DidRaidActiveHeroInstanceKeyChanged;

			nodeRespawn = null;

			goTitle = null;

			base.DoClose();
		}

		void UserData_DidRaidActiveHeroInstanceKeyChanged(UserGameData sender, string oldvalue, string newvalue)
		{
			Respawn();
		}

		IEnumerator CO_Update()
		{
			while(true) {
				yield return null;
			}
		}

		IEnumerator CO_RegenStat()
		{
			// The tick is both the wait and the delta, so rates are per second. For example, the
			// gauge gains 10 per second, which is 7 per tick.
			var tick = 0.7f;

			while(true) {
				RegenSkillGauge(tick);
				RegenHeroHpSp(tick);

				yield return tick.WaitUnscaledSec();
			}
		}

		void RegenSkillGauge(float delta)
		{
			var hero = PlayerHeroAi.Shared;

			if(hero == null) {
				return;
			}
			hero.AddSkillGauge(10f * delta);
		}

		void RegenHeroHpSp(float delta)
		{
			var hero = BattleStage.Shared.Hero;

			if(hero == null) {
				return;
			}
			// Heals a tenth of max HP per second, e.g. HpMax 200 gives 14 per 0.7 tick.
			hero.Hp.Heal(hero.Hp.HpMax / 10f * delta);

			var hero_ai = PlayerHeroAi.Shared;
			// SP follows the same rate, a tenth of SpMax per second.
			hero_ai.AddSp(hero_ai.LiveModel.SpMax / 10f * delta);
		}

		public void Respawn()
		{
			// Each call restarts the respawn routine through the same handle.
			CO_Respawn().StartSchedulerUpdate(ref handleRespawn);
		}

		IEnumerator CO_Respawn()
		{
			// Respawns at the current hero's position, or at nodeRespawn when there is no hero.
			var spawn_pos = (BattleStage.Shared.Hero != null
								? BattleStage.Shared.Hero.WorldPosition2D
								: (Vector2)nodeRespawn.position);
			var user = VKGameSystem.Shared.userData;

			// Servants are spawned only after the hero spawn finishes, all at the same position.
			yield return BattleStage.Shared.SpawnHero(spawn_pos, user.RaidActiveHeroInstanceKey);

			var servants = user.GetBattleActiveInstancedServantModels();

			foreach(var servant in servants) {
				BattleStage.Shared.SpawnServant(spawn_pos, servant);
			}
		}
	}
}
