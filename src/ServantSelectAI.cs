using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// AI of a servant shown in the home menus: it stays where the menu put it and, while
    /// flyingMove is on, hovers up and down around that place.
    /// </summary>
    public class ServantSelectAI : ActorAI
    {
        private const float kFLYING_HEIGHT = 0.08f;
        private const float kFLYING_PERIOD = 1.5f;

        public bool flyingMove = true;

        private Vector2 restPosition;
        private float flyingTime;

        protected override void OnRun()
        {
            base.OnRun();
            flyingTime = 0f;
        }

        protected override void OnTick(float local_delta)
        {
            base.OnTick(local_delta);
            // The rest place is taken on the first tick, after the menu has attached the servant.
            if (flyingTime == 0f) restPosition = Actor.LocalPosition2D;
            flyingTime += local_delta;

            float height = flyingMove ? Mathf.Sin(flyingTime * (2f * Mathf.PI / kFLYING_PERIOD)) * kFLYING_HEIGHT : 0f;
            Actor.LocalPosition2D = restPosition + Vector2.up * height;
        }
    }
}
