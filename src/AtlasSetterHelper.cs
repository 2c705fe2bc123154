/*
 * Assigns the serialized sprite atlas to each non-null entry of users during Awake; a null users
 * array is skipped entirely.
 */
namespace Evnonex {
	using Sirenix.OdinInspector;
	using UnityEngine;
	using UnityEngine.U2D;

	/** Sprite Atlas 를 넣어주기 위한 헬퍼 컴포넌트 */
	public class AtlasSetterHelper : SerializedMonoBehaviour, ISpriteAltlasProvider {
		[SerializeField] public SpriteAtlas atlas;
		[SerializeField, ShowInInspector] public ISpriteAtlasUser[] users;
		
		public AtlasSetterHelper() {}

		private void Awake() {
			if (users != null) {
				for (int i = 0; i < users.Length; i++) {
					var user = users[i];
					if (user == null) {
						continue;
					}
					users[i].Atlas = atlas;
				}
			}
		}
	}
}
