namespace Evnonex {
	using Sirenix.OdinInspector;
	using UnityEngine;
	
	/** 전투에서 상호작용하는 오브젝트의 타입 정보 */
	public class BattleEntity : ClosableMonoBehaviour {
		/// <summary>
		/// Side and flags that hit checks compare against masks.
		/// </summary>
		[SerializeField, ShowInInspector] public BattleEntityInfo entityInfo;

		protected override void DoClose() {}
	}
}
