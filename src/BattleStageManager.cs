/*
 * Singleton component whose DoClose defers entirely to the base implementation.
 */
namespace Evnonex {
	public class BattleStageManager : MonoBehaviourSingleton<BattleStageManager> {
		public BattleStageManager() {}

		protected override void DoClose() {
			base.DoClose();
		}

		public void LoadStage(string name) {
		}
	}
}
