using Sirenix.OdinInspector;
using UnityEngine;

namespace Evnonex {
	public class SerializeSingletonMonoBehaviour<T> : SerializedMonoBehaviour where T : SerializedMonoBehaviour, IClosable {
		private static T shared;

		public static T Shared {
			get { return shared; }
		}

		/// <summary>
		/// 싱글톤 객체가 없으면 씬에서 찾아서 넘겨준다
		/// ** Caution ** try to use this function in Awake() function of MonoBehaviour
		/// </summary>
		public static T FindExist()
		{
			if(shared == null) {
				// Falls back to a scene search when no Awake has registered an instance yet.
				shared = FindObjectOfType<T>();
			}

			return shared;
		}

		protected virtual void Awake()
		{
			// The newest instance to wake wins, and the previous one is closed.
			if(shared != this) {
				shared?.Close();
				shared = this as T;
			}
		}

		public virtual void Close()
		{
			// release the references
			if(shared == this) {
				shared = null;
			}
		}
	}
}
