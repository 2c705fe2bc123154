/*
 * Singleton that caches the Camera on its own GameObject in Awake and releases it on destroy;
 * PlayerUi binds its canvas to this camera.
 */
namespace Evnonex
{
    using UnityEngine;

    public class UiCamera : MonoBehaviourSingleton<UiCamera>
    {
        public Camera Camera { get; protected set; }

        protected override void Awake()
        {
            base.Awake();
            this.Camera = GetComponent<Camera>();
        }

        protected override void OnDestroy()
        {
            this.Camera = null;
            base.OnDestroy();
        }
    }
}
