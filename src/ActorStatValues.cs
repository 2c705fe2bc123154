/*
 * Holds one actor's sixteen float stats, each a CoValueFloat whose Final value the live model
 * reads. SetZero and SetOne first call Close and then give every field a fresh CoValueFloat of 0
 * or 1. Because this is a struct of references, a copy shares the same CoValueFloat objects.
 * Methods that replace fields change the stored struct only when called through a field or
 * variable, not through a property.
 */
using UnityEngine;

namespace Evnonex{
    /// <summary>
    /// Marks the struct for serialization of its public fields.
    /// </summary>
    [System.Serializable]
    public struct ActorStatValues : IClosable{
        
        public CoValueFloat hpMax;
        public CoValueFloat hpRegen;

        public CoValueFloat staminaMax;
        public CoValueFloat staminaRegen;
        
        public CoValueFloat attackPower;

        public CoValueFloat spMax;
        public CoValueFloat spGainScale;

        public CoValueFloat aimError;
        public CoValueFloat weaponRepairPerSec;

        public CoValueFloat collisionImpulsPower;
        public CoValueFloat movingSpeed; // live move speed.

        public CoValueFloat criticalRate;
        public CoValueFloat criticalDamageScale;

        public CoValueFloat evasionDurationScale;

        public CoValueFloat rangeAttackPower;

        public CoValueFloat chargeAttackScale;

        /// <summary>
        /// Close runs first so that fields already holding a CoValueFloat are closed, not just
        /// overwritten. On a default struct every field is null, and the null-conditional calls in
        /// Close simply do nothing.
        /// </summary>
        public void SetZero(){
            Close();
            hpMax = new CoValueFloat(0f);
            hpRegen = new CoValueFloat(0f);

            staminaMax = new CoValueFloat(0f);
            staminaRegen = new CoValueFloat(0f);

            attackPower = new CoValueFloat(0f);

            spMax = new CoValueFloat(0f);
            spGainScale = new CoValueFloat(0f);

            aimError = new CoValueFloat(0f);
            weaponRepairPerSec = new CoValueFloat(0f);

            collisionImpulsPower = new CoValueFloat(0f);
            movingSpeed = new CoValueFloat(0f);
            
            criticalRate = new CoValueFloat(0f);
            criticalDamageScale = new CoValueFloat(0f);

            evasionDurationScale = new CoValueFloat(0f);
            
            rangeAttackPower = new CoValueFloat(0f);

            chargeAttackScale = new CoValueFloat(0f);
        }
        /// <summary>
        /// Same close-then-rebuild order as SetZero, giving every one of the sixteen stats the
        /// value 1.0.
        /// </summary>
        public void SetOne(){
            Close();
            hpMax = new CoValueFloat(1.0f);
            hpRegen = new CoValueFloat(1.0f);
            
            staminaMax = new CoValueFloat(1.0f);
            staminaRegen = new CoValueFloat(1.0f);
            
            attackPower = new CoValueFloat(1.0f);
            
            spMax = new CoValueFloat(1.0f);
            spGainScale = new CoValueFloat(1.0f);
            
            aimError = new CoValueFloat(1.0f);
            weaponRepairPerSec = new CoValueFloat(1.0f);
            
            collisionImpulsPower = new CoValueFloat(1.0f);
            movingSpeed = new CoValueFloat(1.0f);
            
            criticalRate = new CoValueFloat(1.0f);
            criticalDamageScale = new CoValueFloat(1.0f);
            
            evasionDurationScale = new CoValueFloat(1.0f);
            
            rangeAttackPower = new CoValueFloat(1.0f);
            
            chargeAttackScale = new CoValueFloat(1.0f);
        }

        /// <summary>
        /// Each ?.Close tolerates a field that is already null, so Close can run twice or on a
        /// struct never set up. Each closed field is then nulled, and reading Final through a
        /// nulled field throws NullReferenceException.
        /// </summary>
        public void Close(){
            hpMax?.Close(); hpMax = null;
            hpRegen?.Close(); hpRegen = null;
            
            staminaMax?.Close(); staminaMax = null;
            
            attackPower?.Close(); attackPower = null;
            
            spMax?.Close(); spMax = null;
            spGainScale?.Close(); spGainScale = null;
            
            aimError?.Close(); aimError = null;
            weaponRepairPerSec?.Close(); weaponRepairPerSec = null;
            
            collisionImpulsPower?.Close(); collisionImpulsPower = null;
            movingSpeed?.Close(); movingSpeed = null;
            
            criticalRate?.Close(); criticalRate = null;
            criticalDamageScale?.Close(); criticalDamageScale = null;
            
            evasionDurationScale?.Close(); evasionDurationScale = null;
            
            rangeAttackPower?.Close(); rangeAttackPower = null;
            
            chargeAttackScale?.Close(); chargeAttackScale = null;

        }
    }
}
