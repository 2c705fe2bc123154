/*
 * Holds two touch indicator bar images and looks them up by child path when the inspector leaves
 * them empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Evnonex
{
	public class HeroAttachUI : MonoBehaviour
	{
		public Image touchIndicatorBar;
		public Image touchIndicator2Bar;

		void Awake ()
		{
			if (touchIndicatorBar == null) {
				touchIndicatorBar = transform.Find("touchIndicator/fg").GetComponent<Image> ();
			}
			if (touchIndicator2Bar == null) {
				touchIndicator2Bar = transform.Find("touchIndicator/fg2").GetComponent<Image> ();
			}
		}

		void OnDestroy()
		{
			touchIndicatorBar = null;
		}
	}
}
