using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EvnonexHost;
using Keiwando.BigInteger;
using UnityEngine;
using Xunit;
using static Evnonex.Tests.TestGame;

namespace Evnonex.Tests
{
	/// The battle run: from raid ready at home into battle-root and its rooms, a room cleared, and
	/// the hero's death through the result screen back home with the run's takings saved.
	public class BattleRunTests
	{
		/// Home, raid ready (hero, then depth), start: the first room of the run is in.
		internal static BattleRunComposer StartRun(Action atReady = null)
		{
			TestGame.Start();
			// The game's awaits resume on frames of this test's thread.
			UnityEngine.StandIn.Engine.InstallSynchronizationContext();
			FramesUntil(() => HomeUI.Shared != null && BattleStage.IsReady && BattleStage.Shared.Hero != null, 600, "no hero at home");
			Assert.True(GameHost.Click("btnRaid"));
			FramesUntil(() => UnityEngine.Object.FindObjectOfType<HomeRaidHeroSelectUI>() != null, 120, "no hero select");
			GameHost.Frames(30);
			Assert.True(GameHost.Click("btnNext"));
			FramesUntil(() => UnityEngine.Object.FindObjectOfType<HomeRaidReadyOverUI>() != null, 120, "no raid ready");
			atReady?.Invoke();
			Assert.True(GameHost.Click("btnNext"));
			FramesUntil(() => BattleRunComposer.Shared != null && BattleRunComposer.Shared.ActiveRoom != null
				&& BattleRunComposer.Shared.ActiveRoom.IsInitialized && BattleStage.Shared.Hero != null, 1200, "no room in battle");
			return BattleRunComposer.Shared;
		}

		internal static BattleRunResultUI KillHero()
		{
			var hp = BattleStage.Shared.Hero.Hp;
			hp.Damage(hp.HpMax, true);
			FramesUntil(() => BattleRunResultUI.Shared != null, 600, "no result screen");
			return BattleRunResultUI.Shared;
		}

		/// Taps through the tally, then Continue once it is enabled: home again.
		internal static void ContinueHome(BattleRunResultUI result)
		{
			GameHost.Frames(2);
			result.OnPointerClick(null);
			FramesUntil(() => result.btnContinue.enabled, 600, "continue stays disabled");
			Assert.True(GameHost.Click("btnContinue"));
			FramesUntil(() => BattleRunComposer.Shared == null && HomeUI.Shared != null, 600, "not home again");
		}

		[Fact]
		public void ARunHasSixStagesWithTheGreyWitchLast()
		{
			var run = StartRun();
			var bosses = (List<BossModel>)typeof(BattleRunComposer).GetField("bossModels", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(run);

			Assert.Equal(6, bosses.Count);
			Assert.Equal("GREY@BOSS", bosses.Last().GetDbKey());
			Assert.Equal(6, bosses.Select(b => b.GetDbKey()).Distinct().Count());
			// The stages' rooms come from both themes of the room table.
			var themes = (StageThemeTypes[])typeof(BattleRunComposer).GetField("stageSequence", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			Assert.Equal(VkDB.roomTable.themeMap.Keys.OrderBy(t => t), themes.Distinct().OrderBy(t => t));
			// The first stage: four normal rooms and its boss room, from the first.
			Assert.Equal(5, run.StageRoomCount);
			Assert.Equal(0, run.CurrentStageRoomIndex);
			Assert.Equal(RoomTypes.NORMAL, run.ActiveRoom.roomType);

			ContinueHome(KillHero());
		}

		/// Each wave spawns, then dies to the last monster.
		static void KillTheWaves(StageRoom room)
		{
			var world = BattleStage.Shared.World;
			foreach (var wave in room.Waves) {
				FramesUntil(() => world.MonsterCount == wave.spawners.Length, 600, "the wave did not spawn");
				foreach (var mon in world.cachedMonsterUnits.ToArray())
					mon.Hp.Damage(mon.Hp.HpMax, true);
				FramesUntil(() => world.MonsterCount == 0, 60, "monsters alive");
			}
		}

		[Fact]
		public void ARoomIsClearedWhenItsMonstersDieAndItsChestIsCaught()
		{
			var run = StartRun();
			var user = VKGameSystem.Shared.userData;
			BigInteger before = user.souls;
			var room = run.ActiveRoom;
			KillTheWaves(room);

			// The chest drops, opens and its souls fly to the hero; then the room is cleared.
			FramesUntil(() => room.exitGate.gameObject.activeSelf, 1800, "the gate stays shut");
			int souls = RaidRunContext.Shared.CollectedSouls;
			Assert.True(souls >= 10);
			Assert.Equal(before + souls, user.souls);
			Assert.Equal(before + souls, UserGameData.LoadOrCreate().souls);

			ContinueHome(KillHero());
		}

		[Fact]
		public void GoingHomeFromThePauseWhileTheChestDropsEndsItsDrop()
		{
			var run = StartRun();
			KillTheWaves(run.ActiveRoom);
			FramesUntil(() => UnityEngine.Object.FindObjectOfType<RewardChest>() != null, 600, "no chest");
			GameHost.Frames(2);
			// Paused as the pause screen does, the chest hangs in its drop until the room goes.
			BattleStage.Shared.UnityTimeScale = 0f;
			ContinueHome(KillHero());
			GameHost.Frames(60);
		}

		static void OpenTheGate(StageRoom room)
		{
			FramesUntil(() => {
				foreach (var a in BattleStage.Shared.World.cachedMonsterUnits.ToArray())
					a.Hp.Kill();
				return room.exitGate.gameObject.activeSelf;
			}, 3600, "the gate stays shut");
		}

		[Fact]
		public void ADodgeIntoTheOpenGateLeadsToTheNextRoom()
		{
			var run = StartRun();
			var room = run.ActiveRoom;
			OpenTheGate(room);
			var hero = BattleStage.Shared.Hero;
			hero.WorldPosition2D = (Vector2)room.exitGate.transform.position + Vector2.down;
			// Poisoned into the gate: the poison stops as the hero leaves the world for the next room
			// (it takes build-up again), so no tick reaches the old hero in its last frame.
			var poison = Damage.Claim();
			poison.conditionDamages.Add(new ConditionDamageData { type = ConditionTypes.POISON, amount = 1000f });
			poison.Apply(hero.Hp, hero.BodyCenterPosition);
			GameHost.Frames(1);
			float buildUpAtExit = 0f;
			BattleStage.Shared.World.AiUnitExitWorld += a => { if (a == hero) buildUpAtExit = hero.CachedDefenseUnit.ApplyConditionDamage(ConditionTypes.POISON, 1f); };
			Assert.True(AiHero.PlayerHeroAi.Shared.TryEvasionAction(Vector2.up));
			FramesUntil(() => run.ActiveRoom != room && run.ActiveRoom?.IsInitialized == true, 1200, "no next room");
			Assert.NotEqual(0f, buildUpAtExit);
			GameHost.Wait(1f);

			ContinueHome(KillHero());
		}

		[Fact]
		public void SwingingIntoTheOpenGateLeadsToTheNextRoom()
		{
			var run = StartRun();
			var room = run.ActiveRoom;
			OpenTheGate(room);
			BattleStage.Shared.Hero.WorldPosition2D = room.exitGate.transform.position;
			// The hero that the next room takes away is still in its swing.
			FramesUntil(() => {
				BattleStage.Shared.Hero?.ArtsController.TryExecuteArtsCombo(new InputInfo { type = ComboInputTypes.SHORT }, true);
				return run.ActiveRoom != room && run.ActiveRoom?.IsInitialized == true;
			}, 1200, "no next room");
			GameHost.Wait(1f);

			ContinueHome(KillHero());
		}

		[Fact]
		public void TheHerosDeathShowsTheTakingsAndContinueGoesHomeWithThemSaved()
		{
			StartRun();
			var user = VKGameSystem.Shared.userData;
			BigInteger before = user.souls;
			int cores = user.cores;
			FramesUntil(() => BattleStage.Shared.World.MonsterCount > 0, 600, "the room did not start");
			// What the hero has caught so far in this room.
			for (int i = 0; i < 3; i++)
				DropObjectSpawner.DropSoulsShuffle(10, BattleStage.Shared.Hero.WorldPosition2D);
			DropObjectSpawner.DropCore(BattleStage.Shared.Hero.WorldPosition2D);
			FramesUntil(() => RaidRunContext.Shared.CollectedSouls == 30 && RaidRunContext.Shared.CollectedCores == 1, 600, "drops not caught");

			var result = KillHero();
			GameHost.Frames(2);
			result.OnPointerClick(null);
			GameHost.Frames(2);
			Assert.Equal("30", result.tSoulAmount.text);
			Assert.Equal("1", result.tCoreAmount.text);

			ContinueHome(result);
			Assert.Null(RaidRunContext.Shared);
			var saved = UserGameData.LoadOrCreate();
			Assert.Equal(before + 30, saved.souls);
			Assert.Equal(cores + 1, saved.cores);
		}

		[Fact]
		public void TheDepthPanelRefusesWhenShortAndScalesTheRunsMonstersHp()
		{
			var user = VKGameSystem.Shared.userData;
			StartRun(() => {
				var depth = UnityEngine.Object.FindObjectOfType<HomeRaidDepthUI>();
				user.souls = 500;
				// The first step costs 300 souls; the second needs 600 in all.
				Assert.True(GameHost.Click("btnSoulScaleUp"));
				Assert.Equal("x1.5", depth.tCurrentSoulScale.text);
				Assert.True(GameHost.Click("btnSoulScaleUp"));
				Assert.Equal("x1.5", depth.tCurrentSoulScale.text);
				Assert.False(depth.btnSoulScaleUp.interactable);
			});
			Assert.Equal((BigInteger)200, user.souls);
			FramesUntil(() => BattleStage.Shared.World.MonsterCount > 0, 600, "the room did not start");
			var mon = UnityEngine.Object.FindObjectOfType<MonsterUnit>();
			Assert.Equal(VkDB.monsterTable[mon.modelKey].hp * 1.5f, mon.Hp.HpMax, 3);
			ContinueHome(KillHero());
		}

		[Fact]
		public void TheSkillGaugeRunsTheSkillOnlyWhenFull()
		{
			StartRun();
			var ai = Evnonex.AiHero.PlayerHeroAi.Shared;
			FramesUntil(() => BattleStage.Shared.World.MonsterCount > 0, 600, "the room did not start");
			// A monster in front of the hero, where the skill's wave goes.
			var mon = BattleStage.Shared.World.cachedMonsterUnits.First.Value;
			mon.WorldPosition2D = ai.WActor.WorldPosition2D + ai.WActor.LookDirection * 2f;

			ai.LiveModel.SkillCurrent = 50f;
			Assert.True(GameHost.Click("skillGauge"));
			Assert.False(ai.IsSkillCooltime);
			ai.LiveModel.SkillCurrent = ai.LiveModel.SkillMax;
			Assert.True(GameHost.Click("skillGauge"));
			Assert.Equal(0f, ai.LiveModel.SkillCurrent);
			GameHost.Wait(1f);
			Assert.True(mon.IsDead);
			ContinueHome(KillHero());
		}
	}
}
