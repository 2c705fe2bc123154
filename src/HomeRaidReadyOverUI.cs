/*
 * Holds the Next and Prev buttons and the canvas for the raid ready screen, and clears those
 * references when destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;


namespace Evnonex
{
    public class HomeRaidReadyOverUI : SerializedMonoBehaviour
    {
        public Button btnNext;
        public Button btnPrev;

        public Canvas canvas => GetComponent<Canvas>();

        void OnDestroy()
        {
            btnNext = null;
            btnPrev = null;
        }
    }
}
