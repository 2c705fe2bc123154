using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// The boss room's layout for its battle: the area the bosses roam (center), the places they
	/// withdraw to (corners), the camera sizes of the two boss forms and the door that shuts the
	/// hero in.
	/// </summary>
	public class BossRoomSetting : MonoBehaviour
	{
		public BoxCollider2D center;
		public CircleCollider2D[] corners;
		public float bigCamSize = 9f;
		public float smallCamSize = 8f;
		public GameObject goDoor;

		void Awake()
		{
			goDoor.SetActive(false);
		}

		void OnDestroy()
		{
			center = null;
			corners = null;
			goDoor = null;
		}

		public void DoorOn()
		{
			goDoor.SetActive(true);
		}
	}
}
