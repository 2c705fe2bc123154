using DarkTonic.MasterAudio;
using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// Breaks the room's terrain under it when the small boss has morphed in: each terrain child
	/// bursts and is destroyed, and the walk graph is scanned again.
	/// </summary>
	public class TerrainDestroyer : MonoBehaviour
	{
		public void Run()
		{
			foreach (var c in GetComponentsInChildren<Collider2D>())
			{
				if (c.gameObject.layer != CommonConsts.kLAYER_TERRAIN) continue;
				Fx.NewTransientSimple(Fx.ImpactStarA, c.transform.position);
				Destroy(c.gameObject);
			}
			MasterAudio.PlaySoundAndForget(SoundConsts.kCRASH);
			BattleStage.Shared.World.ScanGraph();
		}
	}
}
