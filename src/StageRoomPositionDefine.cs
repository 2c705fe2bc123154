/*
 * Marks a scene object with a string key naming a room position.
 */
using UnityEngine;

namespace Evnonex
{
	
	public class StageRoomPositionDefine : MonoBehaviour 
	{
		[SerializeField]
		public string key;

		public const string kBOSS_POSITION = "BOSS";

		void OnDestroy()
		{
			this.key = null;
		}
	}

}
