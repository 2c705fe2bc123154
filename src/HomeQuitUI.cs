/*
 * Shows a quit prompt as a layered UI. Quit ends the application at once. Cancel raises
 * RequestUiClose with CANCEL and no value, so the owning UI manager can close the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;

namespace Evnonex
{
    public class HomeQuitUI : SerializedMonoBehaviour, ILayerableUi
    {
        public Button btnCancel;
        public Button btnQuit;

        event Action<LayeredUiReturnTypes, object> requestUiClose;

        public HomeQuitUI() : base() { }

        void Start()
        {
            btnCancel.onClick.AddListener(Handle_Cancel);
            btnQuit.onClick.AddListener(Handle_Quit);
        }

        void Handle_Quit()
        {
            Application.Quit();
        }

        void Handle_Cancel()
        {
            requestUiClose?.Invoke(LayeredUiReturnTypes.CANCEL, null);
        }

        /// <summary>
        /// Both properties call GetComponent on every access and are not cached.
        /// </summary>
        public Canvas canvas => GetComponent<Canvas>();
        public CanvasGroup canvasGroup => GetComponent<CanvasGroup>();

        /// <summary>
        /// The event has explicit accessors that forward to the private field, so only this class
        /// can raise it.
        /// </summary>
        public event Action<LayeredUiReturnTypes, object> RequestUiClose
        {
            add { requestUiClose += value; }
            remove { requestUiClose -= value; }
        }

        public bool IsBlocked { get; set; }
        GameObject ILayerableUi.gameObject => gameObject;
    }
}
