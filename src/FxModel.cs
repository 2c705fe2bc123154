/*
 * FxModel is a record read from JSON: an effect asset path, a runner class, a stage layer and a
 * position mode. DoClose releases the path and the runner before the base close.
 * MotionFxRunner.Spawn turns a motion timing's fx proxy into a live effect. It makes a new runner
 * of the configured class, runs it with the model, then places it for the actor and action point.
 */
using Chronos;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using UnityEngine;
namespace Evnonex
{
    /// <summary>
    /// 特效图形，应对应2011年策划案的‘动作效果’
    /// </summary>
    public class FxModel : DbModel {
        [JsonProperty("path")]
        public AssetPath pathFx;
        [JsonProperty("runner")]
        public ClassModelValue<MotionFxRunner> runner;
        /// <summary>
        /// Newtonsoft leaves these initial values when the JSON omits a key, so the effect then
        /// draws on FX_OVER at the actor's body center.
        /// </summary>
        [JsonProperty("layer")]
        public StageLayerTypes layer = StageLayerTypes.FX_OVER;
        [JsonProperty("pos")]
        public FxPosTypes posType = FxPosTypes.ACTOR_CENTER;

        protected override void DoClose() {
            if (pathFx != null) {
                pathFx.Close();
            }
            pathFx = null;
            
            if (runner != null) {
                runner.Close();
            }
            runner = null;

            base.DoClose();
        }
    }

    public abstract class MotionFxRunner : SimpleRunner<FxModel> {
        public static MotionFxRunner Spawn(MotionTimingModel model, BattleActor actor, ref ActionPointInfo act_info) {
            // A motion with no fx proxy has no effect, and the caller gets null.
            if (model.fxProxy == null) {
                return null;
            }
            var fxModel = model.fxProxy.Value;
            var runner = fxModel.runner.New();
            runner.Run(fxModel);
            runner.Spawn(actor, act_info);
            return runner;
        }

        public abstract void Spawn(BattleActor actor, ActionPointInfo act_info);
    }
}
