using System;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// The credits page opened from the settings. It has no buttons of its own: the top bar's
    /// back button (or Escape) closes it.
    /// </summary>
    public class HomeCreditUI : MonoBehaviour, ILayerableUi
    {
        public Canvas canvas
        {
            get { return GetComponent<Canvas>(); }
        }

        public CanvasGroup canvasGroup
        {
            get { return GetComponent<CanvasGroup>(); }
        }

        public event Action<LayeredUiReturnTypes, System.Object> RequestUiClose;

        public bool IsBlocked { get; set; }

        GameObject ILayerableUi.gameObject
        {
            get { return gameObject; }
        }

        private void OnDestroy()
        {
            RequestUiClose = null;
        }
    }
}
