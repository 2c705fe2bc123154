/*
 * Assigns the shared UI camera to this canvas, waiting for that camera to exist if Start runs
 * before it does.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityAsync;

namespace Evnonex
{
    [RequireComponent(typeof(Canvas))]
    public class UiCamaeraGrab : MonoBehaviour
    {
        async void Start()
        {
            if (UiCamera.Shared == null)
                await Await.Until(() => (UiCamera.Shared != null));

            GetComponent<Canvas>().worldCamera = UiCamera.Shared.Camera;
        }
    }
}
