using System;
using System.Collections.Generic;
using System.Linq;
using Evnonex.AiMon;
using EvnonexHost;
using UnityEngine;
using Xunit;

namespace Evnonex.Tests
{
	/// Monster AI in the battle stage: a sleeping monster wakes when it is hit, and an active one
	/// attacks the hero in range and moves toward it out of range, by its pattern's factors; a worm
	/// right above the hero bites it, and a needle bear beside it claws it to bleeding.
	public class AiTests : IDisposable
	{
		public void Dispose()
		{
			TestGame.KillMonsters();
		}

		static float Distance(BattleActor a, BattleActor b)
		{
			return (a.WorldPosition2D - b.WorldPosition2D).magnitude;
		}

		static void HitByHero(WeaponActor hero, MonsterUnit mon)
		{
			var damage = Damage.Claim();
			damage.Attacker = hero;
			damage.type = DamageTypes.PHYSICAL;
			damage.amount = 1f;
			damage.Apply(mon.Hp, mon.Actor.BodyCenterPosition);
			GameHost.Frames(1);
		}

		[Fact]
		public void BasicSleepWakesOnAHit()
		{
			var hero = TestGame.StartHero();
			var mon = TestGame.SpawnMonster(hero);
			var actor = mon.Actor;

			GameHost.Wait(1f);
			Assert.IsType<BasicSleep>(actor.AiRunner);
			Assert.Equal(BattleActor.AiStates.SLEEP, actor.AiState.Value);

			HitByHero(hero, mon);

			Assert.Equal(BattleActor.AiStates.ACTIVE, actor.AiState.Value);
			Assert.IsType<MonsterActive>(actor.AiRunner);
			Assert.Same(hero.Hp, actor.AiBoard.Target);
		}

		[Fact]
		public void AWormRightAboveTheStillHeroBitesIt()
		{
			var hero = TestGame.StartHero();
			var mon = TestGame.SpawnMonster(hero);
			Assert.Equal("WORM@MON", mon.modelKey);
			var worm = mon.Actor;
			int bites = 0;
			hero.Hp.DamagedWithHit += (hp, hit) => { if (hit.attacker == worm) bites++; };

			// Woken with its body on the hero's from above, and held there as the hero's body would
			// hold it: its near sensor sees the hero below it, and it bites.
			float d = worm.BodyRadius + hero.BodyRadius, dy = worm.CenterOffset.y - hero.CenterOffset.y;
			var above = hero.WorldPosition2D + Vector2.up * (d - dy);
			HitByHero(hero, mon);
			TestGame.FramesUntil(() => { worm.WorldPosition2D = above; return bites > 0; }, 300, "the worm's bite hit the air");
		}

		[Fact]
		public void ANeedleBearBesideTheHeroClawsItToBleeding()
		{
			var hero = TestGame.StartHero();
			// Alone with the hero: no other monster's hit leaves the hero immune to the claw.
			foreach (var a in BattleStage.Shared.World.cachedMonsterUnits.ToArray())
				a.Hp.Kill();
			var mon = TestGame.SpawnMonster(hero, "NEEDLE-BEAR@MON");
			int hits = 0;
			hero.Hp.DamagedWithHit += (hp, hit) => { if (hit.attacker == mon.Actor) hits++; };

			// Side by side on the same line, their bodies touching: its claw comes first and bleeds.
			float d = mon.Actor.BodyRadius + hero.BodyRadius, dy = mon.Actor.CenterOffset.y - hero.CenterOffset.y;
			mon.Actor.WorldPosition2D = hero.WorldPosition2D + Vector2.right * MathF.Sqrt(d * d - dy * dy);
			HitByHero(hero, mon);
			TestGame.FramesUntil(() => hits > 0, 300, "the bear did not attack");
			Assert.Equal(0f, hero.CachedDefenseUnit.ApplyConditionDamage(ConditionTypes.BLEED, 1f));
		}

		[Fact]
		public void MonsterActiveAttacksInRangeAndMovesOutOfRange()
		{
			var hero = TestGame.StartHero();
			var mon = TestGame.SpawnMonster(hero);
			var actor = mon.Actor;

			// The monster's pattern maps its starting factors to an attack and to a trace.
			var pattern = mon.LiveModel.Pattern;
			var attack = new ActionFactorSelector(pattern.hatePatterns).GetFactorAction(mon.LiveModel.HateInit);
			var move = new ActionFactorSelector(pattern.survivalPatterns).GetFactorAction(mon.LiveModel.SurvivalInit);
			Assert.Contains(attack, new[] { AiActionTypes.ATK_AP, AiActionTypes.ATK_KEEP, AiActionTypes.ATK_WFUA });
			Assert.Equal(AiActionTypes.MOVE_TRACE, move);

			var executed = new List<IMotionActionRunner>();
			actor.CachedActionController.State.Changed += (c, o, n) => {
				if (n == MotionActionController.States.RUNNING) executed.Add(c.RunningAction);
			};

			// Out of range: woken by a hit, it closes in on the hero without attacking.
			HitByHero(hero, mon);
			float far = Distance(actor, hero);
			GameHost.Wait(2f);
			Assert.True(Distance(actor, hero) < far - 0.5f, "the monster did not move toward the hero");
			Assert.Empty(executed);

			// In range: it stops and attacks with an action whose sensor sees the hero.
			actor.WorldPosition2D = hero.WorldPosition2D + Vector2.right * 0.5f;
			GameHost.Wait(2f);
			Assert.NotEmpty(executed);
			var runner = Assert.IsAssignableFrom<ActorMotionActionRunner>(executed[0]);
			Assert.NotNull(runner.Model.sensorName);
			Assert.Contains(runner.Model, mon.LiveModel.Actions.actionMap.Values);
		}

		[Fact]
		public void AMonstersAlertSignPulsesThreeTimesASecond()
		{
			var hero = TestGame.StartHero();
			var mon = TestGame.SpawnMonster(hero);
			// A monster's warning before its strike, for a second.
			var alert = new Evnonex.Effects.ActorAlert { dir = Vector2.right, pos = mon.Actor.BodyCenterPosition };
			alert.Run(mon.Actor, AlertTimingFlags.FRONT | AlertTimingFlags.LEVEL3);
			Stage.Shared.AddMortalObject(alert);
			GameHost.Frames(1);
			var sign = UnityEngine.Object.FindObjectOfType<SpriteAlert>().GetComponent<SpriteRenderer>();

			// At 60 frames a second, one whole pulse takes 20 frames, a little each frame.
			var alphas = new List<float>();
			for (int i = 0; i < 20; i++) {
				GameHost.Frames(1);
				alphas.Add(sign.color.a);
			}
			Assert.True(alphas.Max() - alphas.Min() > 0.9f, "the sign did not pulse");
			Assert.All(alphas.Zip(alphas.Skip(1)), p => Assert.True(MathF.Abs(p.First - p.Second) < 0.2f, "the sign flickers"));
		}
	}
}
