/*
 * Instantiates a two-button popup and reports the user's answer through RequestUiClose. Create
 * loads the prefab, SetInfo fills the subject and message, and Start hooks both buttons to
 * handlers that play a click sound and raise the event. The popup does not close itself; closing
 * is up to whoever subscribed.
 */
using System;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evnonex
{
    /// <summary>
    /// General popup with a subject, a message and its own OK and cancel buttons, so the top bar
    /// is hidden while it is open. It closes with CONFIRM or CANCEL and no value.
    /// </summary>
    public class HomeGeneralConfirmUI : MonoBehaviour, ILayerableUi, INoTopUI
    {
        private const string kPATH = "home@HomeGeneralConfirmUI";

        public static HomeGeneralConfirmUI Create()
        {
            var ui = kPATH.ToAssetPath().NewNow<HomeGeneralConfirmUI>();
            return ui;
        }

        public TMP_Text tSubject;
        public TMP_Text tMessage;

        public Button btnConfirm;
        public Button btnCancel;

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

        /// <summary>
        /// Clears the event so its subscribers are not held by a destroyed popup.
        /// </summary>
        private void OnDestroy()
        {
            tSubject = null;
            tMessage = null;

            btnConfirm = null;
            btnCancel = null;
            RequestUiClose = null;
        }

        /// <summary>
        /// Buttons are wired in Start, so a click reaches the handlers only after this object's
        /// first frame.
        /// </summary>
        private void Start()
        {
            btnConfirm.onClick.AddListener(Handle_ConfirmClicked);
            btnCancel.onClick.AddListener(Handle_CancelClicked);
        }

        /// <summary>
        /// Only writes text, so it can be called right after Create, before Start has run.
        /// </summary>
        public void SetInfo(string subject, string msg)
        {
            tSubject.text = subject;
            tMessage.text = msg;
        }

        private void Handle_ConfirmClicked()
        {
            MasterAudio.PlaySoundAndForget("Ok");
            // With no subscriber, the click only plays the sound.
            RequestUiClose?.Invoke(LayeredUiReturnTypes.CONFIRM, null);
        }

        private void Handle_CancelClicked()
        {
            MasterAudio.PlaySoundAndForget("Cancel");
            RequestUiClose?.Invoke(LayeredUiReturnTypes.CANCEL, null);
        }
    } /* HomeGeneralConfirmUI */
} /* namespace Evnonex */
