/*
 * Hands the TargetSensor on this object to the parent BattleActor on Awake, filling one sensor
 * slot for each flag chosen in the inspector.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// 센서 이벤트를 사용하는 곳은 별도로 ref를 가져야 한다.
    /// </summary>
    public class ActorSensorDefine : MonoBehaviour
    {
        /// <summary>
        /// Each value is its own bit (2, 4, 8, 16), so several can be combined with bitwise OR.
        /// </summary>
        [Flags]
        public enum Flags
        {
            TARGET = 1 << 1,
            WAKEUP = 1 << 2,
            CLOSE = 1 << 3,
            MELEE = 1 << 4,
        }

        [SerializeField, EnumToggleButtons, HideLabel, Title("TypeFlag")] public Flags flag;

        private void Awake() {
            BattleActor actor = GetComponentInParent<BattleActor>();
            if(actor != null) {
                TargetSensor sensor = GetComponent<TargetSensor>();
                // Each flag is tested on its own, so one sensor can fill several slots; with no
                // flag set the actor receives nothing.
                if((flag & Flags.TARGET) != 0) {
                    actor.TargetSensor = sensor;
                }
                if((flag & Flags.WAKEUP) != 0) {
                    actor.WakeupSensor = sensor;
                }
                if((flag & Flags.CLOSE) != 0) {
                    actor.CloseSensor = sensor;
                }
                if((flag & Flags.MELEE) != 0) {
                    actor.MeleeSensor = sensor;
                }
            }

        }
    }
}
