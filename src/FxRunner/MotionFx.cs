/*
 * Places the configured effect asset for an action. DoRun does nothing; all the work is in Spawn.
 * Spawn picks a point from the model's position mode, creates the effect on the model's stage
 * layer and flips it to the action's direction.
 */
namespace Evnonex.FxRunner
{
    // 使用模型配置的路径，绘制动作特效
    public class MotionFx : MotionFxRunner {

        protected override void DoRun()
        {
            
        }

        public override void Spawn(BattleActor actor, ActionPointInfo act_info)
        {
            // The target point is also used for any position mode not listed below.
            UnityEngine.Vector2 pos = act_info.targetPoint;
            switch (Model.posType)
            {
                case FxPosTypes.TARGET:
                pos = act_info.targetPoint;
                break;

                case FxPosTypes.GROUND:
                pos = act_info.targetPoint;
                // GROUND keeps the target's x but uses the actor's ground y.
                pos.y = actor.WorldPosition2D.y;
                break;

                case FxPosTypes.ACTOR_CENTER:
                pos = actor.BodyCenterPosition;
                break;
            }
            var fx = Model.pathFx.NewNow(Model.layer.GetStageNode(), pos);
            fx.transform.SetFlip2D(act_info.direction);
        }
    }
}
