namespace Evnonex
{
    /// <summary>
    /// AI of a servant shown in the home menus: it stays in place and, while flyingMove is on,
    /// plays its moving (flying) motion.
    /// </summary>
    public class ServantSelectAI : ActorAI
    {
        public bool flyingMove = true;

        protected override void OnRun()
        {
            base.OnRun();
            Actor.BodyMotion.Play(ActorMotionTypes.MOVE);
        }

        protected override void OnTick(float local_delta)
        {
            base.OnTick(local_delta);
            Actor.BodyMotion.SetMovingSpeed(flyingMove ? Actor.LiveModel.MovingSpeed : 0f);
        }
    }
}
