/*
 * Succeeds once the agent's target sensor has seen no target for checkTime seconds, timed from
 * when the action starts. A missing sensor or any detected target ends it at once.
 */
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using NodeCanvas.Framework;

namespace Evnonex
{
    [Category("Evnonex")]
    public class CheckNoSensorTarget : ActionTask<BattleActor>
    {
        public BBParameter<float> checkTime = new BBParameter<float> { value = 1f };
        /// <summary>
        /// Success gives the outcomes described. Any other value flips both results.
        /// </summary>
        public CompactStatus finishStatus = CompactStatus.Success;

        private float beginTime;

        protected override string info
        {
            get
            {
                return $"CheckNoSensor {checkTime} sec";
            }
        }

        protected override void OnExecute()
        {
            beginTime = Time.time;
        }

        protected override void OnUpdate()
        {
            var targetSensor = agent.TargetSensor;

            if (targetSensor == null || targetSensor.HasTarget)
            {
                EndAction(finishStatus != CompactStatus.Success);
            }
            else
            {
                // With checkTime 1 and a start at 5.0, the action ends at the first update where
                // Time.time reaches 6.0.
                if (Time.time - beginTime >= checkTime.value)
                    EndAction(finishStatus == CompactStatus.Success);
            }
        }
    }
}
