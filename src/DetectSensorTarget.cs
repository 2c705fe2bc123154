/*
 * Action that picks a target from the agent's target sensor, writes it to the blackboard variable
 * and succeeds only if a unit was found. When checkVisible is true, a candidate must also have no
 * terrain between it and the agent. Invalid targets are always skipped.
 */
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using NodeCanvas.Framework;

namespace Evnonex
{
    [Category("Evnonex")]
    public class DetectSensorTarget : ActionTask<BattleActor>
    {
        [BlackboardOnly]
        public BBParameter<BattleEntity> targetVar;
        public BBParameter<bool> checkVisible = new BBParameter<bool>(true);
        
        protected override string info
        {
            get
            {
                return $"DetectSensorTarget to {targetVar.ToString()}";
            }
        }

        protected override void OnExecute()
        {
            var targetSensor = agent.TargetSensor;

            if (targetSensor == null)
            {
                // With no sensor the action fails, and targetVar keeps its previous value.
                EndAction(false);
                return;
            }
            
            // Stays default when the sensor has no targets, so targetVar is then overwritten with
            // a null unit and the action fails.
            HpUnitTargetInfo targetInfo = default(HpUnitTargetInfo);

            if( targetSensor.HasTarget )
            {
                if (checkVisible.value)
                {
                    targetInfo = targetSensor.detectedTargets.FindIf(t =>
                    {
                        if (t.unit.IsValidTarget() == false) return false;
                        
                        /* 시야 안임. */
                        if (t.unit.TestNoTerrainBetween(agent.WorldPosition2D))
                        {
                            return true;
                        }

                        return false;
                    });
                }
                else
                {
                    // Accepts any entry whose unit is a valid target, whatever terrain lies in
                    // between.
                    targetInfo = targetSensor.detectedTargets.FindIf(t =>
                    {
                        if (t.unit.IsValidTarget() == false) return false;
                        return true;
                    });
                }
            }

            targetVar.value = targetInfo.unit;

            EndAction(targetInfo.unit != null);
        }
    }
}
