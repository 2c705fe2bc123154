using System;
using System.IO;
using System.Linq;
using EvnonexHost;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide world, as Unity's is: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evnonex.Tests
{
	/// Starts the game once per test run the way the host does, with its own data folder.
	public static class TestGame
	{
		public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "evnonex-tests-" + Environment.ProcessId);

		public static void Start()
		{
			GameHost.Start(DataPath);
		}

		/// Runs frames until done, at most max, and fails with what when it is still not done.
		public static void FramesUntil(Func<bool> done, int max, string what)
		{
			for (int i = 0; i < max && !done(); i++)
				GameHost.Frames(1);
			Assert.True(done(), what);
		}

		/// The game started, with the hero spawned in the stage.
		public static WeaponActor StartHero()
		{
			Start();
			FramesUntil(() => BattleStage.IsReady && BattleStage.Shared.Hero != null, 600, "no hero in the stage");
			return BattleStage.Shared.Hero;
		}

		/// Kills the stage's monsters and waits until their drops have reached the hero, so that no
		/// drop still flies to a hero that the next test takes away.
		public static void KillMonsters()
		{
			foreach (var a in BattleStage.Shared.World.cachedMonsterUnits.ToArray())
				a.Hp.Kill();
			FramesUntil(() => !UnityEngine.StandIn.Engine.AllGameObjects().Any(g => g.GetComponent<DropObject>() is DropObject d && !d.IsDead),
				600, "a drop is still flying");
		}

		/// A monster of the table (by default its first normal one), spawned from its prefab far from
		/// the hero so that neither wakes the other; it starts itself and enters the World on its
		/// first frame.
		public static MonsterUnit SpawnMonster(WeaponActor hero, string key = null)
		{
			key ??= VkDB.monsterTable.defineMap.Values.First(m => m.type == MonsterTypes.NORMAL).key;
			var bmodel = LocalDBExtension.GetKeyedModel<AiActorBaseModel>(key);
			var mon = bmodel.pathAsset.NewNow<MonsterUnit>(BattleStage.Shared.NodeObject, hero.WorldPosition2D + Vector2.right * 20f);
			mon.modelKey = key;
			GameHost.Frames(2);
			Assert.True(mon.Actor.IsInitialized);
			return mon;
		}
	}
}
