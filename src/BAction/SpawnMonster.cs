/*
 * Each hit event looks up the AI actor model keyed by monKey, shows a spawning effect sized by
 * that model within 0.64 units of the actor, and creates the model's MonsterUnit asset at the same
 * point. The unit goes under the active room's object node when a BattleRunComposer exists,
 * otherwise under the stage's object node. It is then tagged with the model's database key.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Evnonex.BAction
{
    [System.Serializable]
    public class SpawnMonster : AlertMotionAction
    {
        private RunModel runModel;
        protected override void DoClose()
        {
            this.runModel = null;
            base.DoClose();
        }

        protected override void DoOnetimeInit()
        {
            this.runModel = Model.runner.GetSharedModel<RunModel>();
        }

        protected override void InternalOnExecute()
        {
        }
        public override void ExecutionUpdateTime(float delta)
        {
        }
        public override void Handle_MotionStateChanged(ActionMotionStates oldvalue, ActionMotionStates newvalue)
        {
        }
        protected override void InternalHandle_HitEvent(TimingEventData.Info info, MotionVar vars)
        {
            var monModel = LocalDBExtension.GetKeyedModel<AiActorBaseModel>(runModel.monKey);

            // A random offset of up to 0.64 units in any direction from the actor, shared by the
            // effect and the unit.
            var pos = this.Actor.WorldPosition2D + Random.insideUnitCircle * 0.64f;

            Fx.NewSpawningFx(monModel.spawnFxSize, pos);

            Transform root;

            if (BattleRunComposer.Shared != null)
                root = BattleRunComposer.Shared.ActiveRoom.nodeObject;
            else
                root = Stage.Shared.NodeObject;

            var mon = monModel.pathAsset.NewNow<MonsterUnit>(root, pos, false);
            // Records which database model the unit was created from.
            mon.modelKey = monModel.GetDbKey();
        }

        protected override void OnAlertComplete()
        {

        }

        class RunModel : IClosable
        {
            [JsonProperty("num")]
            public int num;
            [JsonProperty("monKey")]
            public string monKey;
            public void Close()
            {
                this.monKey = null;
            }
        }
    }
}
