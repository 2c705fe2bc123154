using Evnonex.AiHero;
using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// One raid run, from raid ready at home to the result or the clear scene: the soul scale
	/// chosen before the run, and the score, souls, cores and boss kills of the run. Caught souls
	/// are multiplied by the soul scale. The takings go into the user data and are saved at every
	/// room clear and boss kill and at the run's end, so a run never loses what it has banked.
	/// </summary>
	public class RaidRunContext : IClosable
	{
		/// <summary>
		/// Each paid step of the raid depth raises the scale by this much: x1, x1.5, x2, ...
		/// </summary>
		public const float kSOUL_SCALE_STEP = 0.5f;

		private static RaidRunContext shared;

		private int catchedSouls;
		private int committedSouls;
		private int committedCores;

		protected RaidRunContext()
		{
			ResetSoulScale();
		}

		public static RaidRunContext Shared => shared;

		/// <summary>
		/// A new run replaces the previous context, so its scale starts again at x1.
		/// </summary>
		public static RaidRunContext Create()
		{
			Destroy();
			shared = new RaidRunContext();
			return shared;
		}

		public static void Destroy()
		{
			if (shared != null) {
				shared.Close();
				shared = null;
			}
		}

		public void Close()
		{
			if (ReferenceEquals(shared, this)) {
				shared = null;
			}
		}

		public float SoulScale { get; protected set; }
		public int Score { get; set; }
		public int CollectedCores { get; protected set; }
		public int BossKillCouint { get; protected set; }

		/// <summary>
		/// The caught souls times the soul scale, rounded down.
		/// </summary>
		public int CollectedSouls {
			get { return Mathf.FloorToInt(catchedSouls * SoulScale); }
		}

		public void UpSoulScale()
		{
			SoulScale += kSOUL_SCALE_STEP;
		}

		public void ResetSoulScale()
		{
			SoulScale = 1f;
		}

		/// <summary>
		/// The run begins on the battle stage: the tallies start from zero, the soul scale stays.
		/// </summary>
		public void Init()
		{
			Score = 0;
			catchedSouls = 0;
			committedSouls = 0;
			CollectedCores = 0;
			committedCores = 0;
			BossKillCouint = 0;
		}

		public void OnCatchDropObject(DropObject drop)
		{
			switch (drop.GetComponent<DropObjectSpawner>().type) {
				case DropObjectSpawner.Types.SMALL: catchedSouls += DropObjectSpawner.kAMOUNT_SMALL; break;
				case DropObjectSpawner.Types.MEDIUM: catchedSouls += DropObjectSpawner.kAMOUNT_MEDIUM; break;
				case DropObjectSpawner.Types.BIG: catchedSouls += DropObjectSpawner.kAMOUNT_BIG; break;
				case DropObjectSpawner.Types.CORE: CollectedCores += 1; break;
				case DropObjectSpawner.Types.POTION: PlayerHeroAi.Shared.AddPotion(1); break;
			}
		}

		public void OnRoomClear()
		{
			CommitTakings();
		}

		public void OnKilledBoss(BossModel boss)
		{
			BossKillCouint += 1;
			CommitTakings();
		}

		public void OnGameClear()
		{
			CommitTakings();
		}

		public void OnGameOver()
		{
			CommitTakings();
		}

		/// <summary>
		/// Adds the souls and cores caught since the last commit to the user data, keeps the hero's
		/// potions as the stock for the next run, and saves.
		/// </summary>
		private void CommitTakings()
		{
			var ud = VKGameSystem.Shared.userData;
			var souls = CollectedSouls;
			ud.souls += souls - committedSouls;
			ud.cores += CollectedCores - committedCores;
			committedSouls = souls;
			committedCores = CollectedCores;
			ud.potionNum = PlayerHeroAi.Shared.PotionCount;
			VKGameSystem.Shared.SaveUserData();
		}
	}
}
