using System;
using System.Linq;
using EvnonexHost;
using UnityEngine;
using Xunit;

namespace Evnonex.Tests
{
	/// Actors in the battle stage: a hit of the hero's weapon takes the defence-adjusted damage off
	/// a monster, poison ticks and wears off, each condition starts from a hit of its source, and death
	/// takes the monster out of the World.
	public class ActorTests
	{
		static MonsterUnit SpawnMonster(WeaponActor hero)
		{
			var mon = TestGame.SpawnMonster(hero);
			// No regeneration, so every change of hp below is damage.
			mon.Hp.HpRegen = 0f;
			return mon;
		}

		static Damage HeroWeaponDamage(WeaponActor hero)
		{
			var damage = Damage.Claim();
			damage.Attacker = hero;
			damage.type = DamageTypes.PHYSICAL;
			damage.amount = hero.LiveModel.AttackPower + hero.WeaponLiveModel.AttackPower;
			return damage;
		}

		[Fact]
		public void HeroWeaponHitTakesTheDefenceAdjustedDamage()
		{
			var hero = TestGame.StartHero();
			var mon = SpawnMonster(hero);
			float before = mon.Hp.HpCurrent;

			var damage = HeroWeaponDamage(hero);
			var defense = mon.LiveModel.Defense;
			float expected = Math.Max(0f, (damage.amount - defense.reductions[DamageTypes.PHYSICAL])
				* defense.resist.damages[DamageTypes.PHYSICAL].ToDamageScaler());
			Assert.True(expected > 0f);

			// As a melee hit lands: applied at the contact, resolved at the end of the frame.
			damage.Apply(mon.Hp, mon.Actor.BodyCenterPosition);
			Assert.Equal(before, mon.Hp.HpCurrent);
			GameHost.Frames(1);

			Assert.Equal(before - expected, mon.Hp.HpCurrent, 3);
		}

		[Fact]
		public void PoisonTicksDamageOverTimeAndWearsOff()
		{
			var hero = TestGame.StartHero();
			var mon = SpawnMonster(hero);
			var defense = mon.Actor.CachedDefenseUnit;
			float tick = mon.Hp.HpMax * 0.01f;

			var damage = HeroWeaponDamage(hero);
			damage.amount = 0f;
			damage.conditionDamages.Add(new ConditionDamageData { type = ConditionTypes.POISON, amount = 1000f });
			damage.Apply(mon.Hp, mon.Actor.BodyCenterPosition);
			GameHost.Frames(2);

			// The tick was fixed from the hp the poison found; a sturdier monster outlives it.
			float sturdy = mon.Hp.HpMax * 20f;
			mon.Hp.HpMax = sturdy;
			mon.Hp.HpCurrent = sturdy;

			GameHost.Wait(1f);
			float lost = sturdy - mon.Hp.HpCurrent;
			Assert.True(lost >= tick);
			Assert.Equal(Math.Round(lost / tick) * tick, lost, 2);
			// No build-up is taken while the poison runs.
			Assert.Equal(0f, defense.ApplyConditionDamage(ConditionTypes.POISON, 1f));

			for (int s = 0; s < 400 && defense.ApplyConditionDamage(ConditionTypes.POISON, 1f) == 0f; s++)
				GameHost.Wait(1f);

			float ended = mon.Hp.HpCurrent;
			GameHost.Wait(1f);
			Assert.Equal(ended, mon.Hp.HpCurrent);
			Assert.True(ended > 0f && ended < sturdy - lost);
		}

		[Fact]
		public void EachConditionStartsFromAHitOfItsSource()
		{
			var hero = TestGame.StartHero();
			var mon = SpawnMonster(hero);
			var defense = mon.Actor.CachedDefenseUnit;
			mon.Hp.HpMax = mon.Hp.HpCurrent = 10000f;

			// Venom, fire, a bolt and a claw, as the monsters' actions deal them.
			foreach (var (act, name, type) in new[] { ("SNAKE-BIG@ACT", "tail-shot", ConditionTypes.POISON),
				("SNAKE-BIG@ACT", "breath", ConditionTypes.BURN), ("GREY-BIG@ACT", "bolt", ConditionTypes.PARALYSIS),
				("GREY-BIG@ACT", "claw", ConditionTypes.BLEED) })
			{
				var model = act.GetKeyedModel<BattleActorActionListModel>().actionMap[name].timings[0].damage;
				model.BuildDamage(hero).Apply(mon.Hp, mon.Actor.BodyCenterPosition);
				GameHost.Frames(2);
				// A running condition takes no build-up.
				Assert.Equal(0f, defense.ApplyConditionDamage(type, 1f));
			}

			// Poison and burn drain hp over time.
			float hp = mon.Hp.HpCurrent;
			GameHost.Wait(1f);
			Assert.True(mon.Hp.HpCurrent < hp);

			// and end within the table's time (4 s, 15 s at the best resist): they take build-up again.
			GameHost.Wait(15f);
			Assert.NotEqual(0f, defense.ApplyConditionDamage(ConditionTypes.POISON, 1f));
			Assert.NotEqual(0f, defense.ApplyConditionDamage(ConditionTypes.BURN, 1f));
		}

		[Fact]
		public void DeathTakesTheMonsterOutOfTheWorld()
		{
			var hero = TestGame.StartHero();
			var mon = SpawnMonster(hero);
			var actor = mon.Actor;
			var hp = mon.Hp;
			var world = BattleStage.Shared.World;
			int count = world.MonsterCount;
			Assert.Contains(actor, world.cachedMonsterUnits);

			hp.Damage(hp.HpMax, true);
			GameHost.Frames(1);

			Assert.True(hp.IsDead);
			Assert.Null(actor.worldNode);
			Assert.DoesNotContain(actor, world.cachedMonsterUnits);
			Assert.Equal(count - 1, world.MonsterCount);

			GameHost.Frames(3);
			Assert.True(actor.IsDead);
		}

		[Fact]
		public void AHeldGuardCostsStaminaAndCutsTheDamageByTheWeaponsPercent()
		{
			var hero = TestGame.StartHero();
			// A finger resting on the screen holds the guard.
			GameHost.Touch(TouchPhase.Began, 640f, 360f);
			GameHost.Wait(0.5f);
			float hp = hero.Hp.HpCurrent, stamina = hero.Stamina.current;
			hero.Hp.Damage(50f);

			// The short sword cuts 40%.
			Assert.Equal(hp - 30f, hero.Hp.HpCurrent, 3);
			Assert.True(hero.Stamina.current < stamina);
			GameHost.Touch(TouchPhase.Ended, 640f, 360f);
		}

		[Fact]
		public void AHitDuringADodgeIsEvaded()
		{
			var hero = TestGame.StartHero();
			// A flick dodges.
			GameHost.Touch(TouchPhase.Began, 640f, 360f);
			GameHost.Touch(TouchPhase.Moved, 800f, 360f);
			GameHost.Touch(TouchPhase.Ended, 800f, 360f);

			// Every hit sensor drops a hit its target evades.
			Assert.True(hero.Hp.TestEvasion(HeroWeaponDamage(hero)));
		}
	}
}
