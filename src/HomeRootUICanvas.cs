/*
 * Points the home canvas at the main camera on each enable.
 */
using UnityEngine;

namespace Evnonex
{
	public class HomeRootUICanvas : MonoBehaviourSingleton<HomeRootUICanvas>
	{
		void OnEnable()
		{
			var canvas = GetComponent<Canvas>();
			canvas.worldCamera = Camera.main;
		}
	}
}
