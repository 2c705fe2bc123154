using System;
using System.Linq;
using EvnonexHost;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;
using static Evnonex.Tests.TestGame;
using Object = UnityEngine.Object;

namespace Evnonex.Tests
{
	/// The witch battles of the boss rooms: the small boss morphs in when the big boss dies, it
	/// goes to phase 2 (its servant joins) at 60 % HP, and a run counts its killed boss once.
	public class BossTests
	{
		const string kROOM = "boss-room";

		static MonsterUnit FindMonster(Func<MonsterUnit, bool> match)
		{
			return BattleStage.Shared.World.cachedMonsterUnits
				.Select(a => a.GetComponent<MonsterUnit>())
				.FirstOrDefault(m => m != null && m.LiveModel != null && !m.Actor.IsDead && match(m));
		}

		static MonsterUnit FindBoss(MonsterUnit except = null)
		{
			return FindMonster(m => m.LiveModel.Type == MonsterTypes.BOSS && m != except);
		}

		/// The hero steps on the room's trigger and hits the witch: she morphs into the big boss,
		/// whose fight begins once its HP bar has charged.
		static MonsterUnit EnterAndWakeTheWitch()
		{
			FramesUntil(() => Object.FindObjectOfType<NpcActor>() != null, 600, "no witch in the room");
			var trigger = Object.FindObjectOfType<BossRoomTrigger>();
			BattleStage.Shared.Hero.WorldPosition2D = trigger.transform.position;
			FramesUntil(() => trigger == null, 60, "the trigger did not see the hero");
			Object.FindObjectOfType<NpcActor>().Hp.Damage(1f);

			FramesUntil(() => FindBoss() != null, 600, "no big boss");
			FramesUntil(() => BossHpUI.Shared.HpMax > 0f && BossHpUI.Shared.HpCurrent == BossHpUI.Shared.HpMax
				&& BattleStage.Shared.UnityTimeScale == 1f,
				600, "the big boss's fight did not begin");
			return FindBoss();
		}

		static MonsterUnit WaitTheSmallBoss(MonsterUnit big)
		{
			FramesUntil(() => FindBoss(big)?.Actor.AiRunner != null, 900, "no small boss");
			GameHost.Frames(2);
			return FindBoss(big);
		}

		/// The boss's room loaded as a scene into the stage, and its battle as the run's composer
		/// runs it.
		static Scheduler.UpdateHandle StartBattle(string key, out BossModel boss, bool heroInRoom = false)
		{
			StartHero();
			Engine.SceneBuilders[kROOM] = () => Scenes.BossRoom(kROOM, key);
			SceneManager.LoadScene(kROOM, LoadSceneMode.Additive);
			FramesUntil(() => Object.FindObjectOfType<StageRoom>()?.IsInitialized == true, 60, "no boss room");
			if (heroInRoom) {
				// The hero walks in past the trigger's line before the battle's runner has started.
				BattleStage.Shared.Hero.WorldPosition2D = Object.FindObjectOfType<StageRoom>().nodeEnter.position + Vector3.up * 7f;
				GameHost.Frames(2);
			}
			boss = key.GetKeyedModel<BossModel>();
			return boss.runner.New().Run(boss, 0).StartSchedulerUpdate();
		}

		static void EndBattle(Scheduler.UpdateHandle battle)
		{
			battle.Dispose();
			BossHpUI.Destroy();
			SceneManager.UnloadSceneAsync(kROOM);
			BattleStage.Shared.UnityTimeScale = 1f;
			KillMonsters();
			GameHost.Frames(2);
		}

		[Fact]
		public void TheSmallBossMorphsInWhenTheBigBossDies()
		{
			var battle = StartBattle(BattleRunComposer.kSAKURA_BOSS_KEY, out var boss);
			try {
				var big = EnterAndWakeTheWitch();
				Assert.Equal(boss.bigBossKey, big.modelKey);
				GameHost.Wait(1f);
				Assert.Null(FindBoss(big));

				big.Hp.Kill();
				var small = WaitTheSmallBoss(big);

				Assert.True(big == null, "the big boss is still there");
				Assert.Equal(boss.smallBossKey, small.modelKey);
				Assert.IsType<AiBoss.SakuraSmallBossAI>(small.Actor.AiRunner);
				// The bar goes on from the small boss's full HP.
				Assert.Equal(small.Hp.HpMax, BossHpUI.Shared.HpCurrent);
			} finally {
				EndBattle(battle);
			}
		}

		[Fact]
		public void AHitsPushLeavesTheBigBossWhereItStoodAndARolledMonsterComesToRest()
		{
			var battle = StartBattle(BattleRunComposer.kSAKURA_BOSS_KEY, out _);
			try {
				var big = EnterAndWakeTheWitch();
				var mon = SpawnMonster(BattleStage.Shared.Hero);
				Vector2 bigAt = big.Actor.WorldPosition2D, monAt = mon.Actor.WorldPosition2D;
				var push = Damage.Claim();
				push.AddEffect(PhysicDamageEffect.Claim(0f, Vector2.right * 8f, 0f));
				push.Apply(big.Hp, big.Actor.BodyCenterPosition);
				// A dodge into a monster rolls it away; nothing steers the sleeping monster.
				Assert.True(mon.TryRolling(Vector2.right * 8f, false));
				GameHost.Wait(4f);

				Assert.Equal(bigAt, big.Actor.WorldPosition2D);
				// The monster's body brakes by its grade (B, 0.8): about 8 / 0.8 = 10 units, then rest.
				Assert.InRange(mon.Actor.WorldPosition2D.x - monAt.x, 8f, 10f);
				Assert.True(mon.Actor.CachedMovingUnit.Velocity.magnitude < 0.5f);
			} finally {
				EndBattle(battle);
			}
		}

		[Fact]
		public void TheHeroPastTheTriggersLineBeforeItComesOnStillStartsTheBattle()
		{
			var battle = StartBattle(BattleRunComposer.kSAKURA_BOSS_KEY, out _, true);
			try {
				FramesUntil(() => Object.FindObjectOfType<NpcActor>() != null, 600, "no witch in the room");
				GameHost.Frames(2);
				Object.FindObjectOfType<NpcActor>().Hp.Damage(1f);
				FramesUntil(() => FindBoss() != null, 600, "no big boss");
			} finally {
				EndBattle(battle);
			}
		}

		[Fact]
		public void SakurasTailDownHurtsTheHeroJustBelowHer()
		{
			var battle = StartBattle(BattleRunComposer.kSAKURA_BOSS_KEY, out _);
			try {
				var big = EnterAndWakeTheWitch();
				var hero = BattleStage.Shared.Hero;
				var actor = big.Actor;
				var tailDown = big.LiveModel.Actions.actionMap["tail-down"];
				int hurt = 0;
				hero.Hp.DamagedWithHit += (hp, hit) => {
					if (hit.attacker == actor && (actor.CachedActionController.RunningAction as ActorMotionActionRunner)?.Model == tailDown) hurt++;
				};
				// Held 1.3 below her feet, where her AI picks the downward tail.
				FramesUntil(() => {
					hero.WorldPosition2D = actor.WorldPosition2D + Vector2.down * 1.3f;
					return hurt > 0;
				}, 1800, "the tail-down did not reach the hero");
			} finally {
				EndBattle(battle);
			}
		}

		[Fact]
		public void TheSmallBossGoesToPhase2At60PercentHp()
		{
			var battle = StartBattle(BattleRunComposer.kNEEDLE_BOSS_KEY, out var boss);
			try {
				var big = EnterAndWakeTheWitch();
				big.Hp.Kill();
				var small = WaitTheSmallBoss(big);
				string servant = boss.runner.GetSharedModel<Boss.NeedleWitchBattle.RunModel>().servantKey;

				small.Hp.HpCurrent = small.Hp.HpMax * 0.61f;
				GameHost.Wait(1f);
				Assert.Null(FindMonster(m => m.modelKey == servant));

				// Phase 2: its servant joins it.
				small.Hp.HpCurrent = small.Hp.HpMax * 0.59f;
				FramesUntil(() => FindMonster(m => m.modelKey == servant) != null, 300, "phase 2 did not begin");
			} finally {
				EndBattle(battle);
			}
		}

		[Fact]
		public void Phase2BeganDuringAPatternOpensWithItsSummon()
		{
			var battle = StartBattle(BattleRunComposer.kSNAKE_BOSS_KEY, out _);
			try {
				var big = EnterAndWakeTheWitch();
				big.Hp.Kill();
				var small = WaitTheSmallBoss(big);
				GameHost.Wait(1f);

				// Its first pattern is running when its HP falls to 59 %.
				small.Hp.HpCurrent = small.Hp.HpMax * 0.59f;
				FramesUntil(() => FindMonster(m => m.modelKey == "WORM@MON") != null, 60 * 12, "phase 2 did not open with its summon");
			} finally {
				EndBattle(battle);
			}
		}

		/// From home into a run, through the first stage's normal rooms to its boss room, whose
		/// witch falls in both forms.
		static BattleRunComposer RunToTheKilledBoss()
		{
			var run = BattleRunTests.StartRun();
			while (true) {
				FramesUntil(() => run.ActiveRoom != null && run.ActiveRoom.IsInitialized, 1200, "no room");
				var room = run.ActiveRoom;
				if (room.roomType == RoomTypes.BOSS)
					break;
				FramesUntil(() => {
					foreach (var a in BattleStage.Shared.World.cachedMonsterUnits.ToArray())
						a.Hp.Kill();
					return room.exitGate.gameObject.activeSelf;
				}, 3600, "the gate stays shut");
				BattleStage.Shared.Hero.WorldPosition2D = room.exitGate.transform.position;
				FramesUntil(() => run.ActiveRoom != room, 600, "the gate does not lead on");
			}
			Assert.Equal(0, RaidRunContext.Shared.BossKillCouint);

			var big = EnterAndWakeTheWitch();
			// Out of the bosses' sight, the hero lives through the fight.
			BattleStage.Shared.Hero.WorldPosition2D = new Vector2(40f, -40f);
			big.Hp.Kill();
			var small = WaitTheSmallBoss(big);
			// Past phase 2, whose servant joins it in slow motion, the small boss falls.
			small.Hp.HpCurrent = small.Hp.HpMax * 0.5f;
			GameHost.Wait(6f);
			small.Hp.Kill();
			FramesUntil(() => RaidRunContext.Shared.BossKillCouint > 0, 1200, "the boss's death was not reported");
			return run;
		}

		[Fact]
		public void TheRunCountsItsKilledBossOnce()
		{
			var run = RunToTheKilledBoss();
			// The chest drops and the run waits for the hero at the gate: still one boss.
			GameHost.Wait(5f);
			Assert.Equal(1, RaidRunContext.Shared.BossKillCouint);
			Assert.False(run.isBossDead);

			BattleRunTests.ContinueHome(BattleRunTests.KillHero());
		}

		[Fact]
		public void AMonsterThatDiesAfterTheBossRoomIsClearedDropsItsSoulsToTheHero()
		{
			var run = RunToTheKilledBoss();
			// The chest's souls are caught and the gate opens: the room's mortals are closed.
			FramesUntil(() => run.ActiveRoom.exitGate.gameObject.activeSelf && run.RoomMortals == null, 1800, "the gate stays shut");
			int souls = RaidRunContext.Shared.CollectedSouls;

			// A monster left over from the fight dies.
			SpawnMonster(BattleStage.Shared.Hero).Hp.Kill();
			FramesUntil(() => RaidRunContext.Shared.CollectedSouls > souls, 600, "its souls did not reach the hero");
			KillMonsters();

			BattleRunTests.ContinueHome(BattleRunTests.KillHero());
		}
	}
}
