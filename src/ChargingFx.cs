/*
 * Drives three particle systems from one charge level. Setting Power clamps it to 0..1 and scales,
 * together, the main system's emission and start speed, the sub system's emission and the center
 * system's start size. Init plays all three and Clear stops them for pooling. The edit-mode
 * attribute lets the effect run in the editor too.
 */
using UnityEngine;

namespace Evnonex
{
    [ExecuteInEditMode]
    public class ChargingFx : ClosableMonoBehaviour, IPoolable, IGameObjectDestroyable, IClearInit {
        public ParticleSystem mainParticles;
        public ParticleSystem subParticles;
        public ParticleSystem centerParticles;

        protected float chargingPower;
        
        /// <summary>
        /// Only drops the references; the particle systems are neither stopped nor destroyed here.
        /// </summary>
        protected override void DoClose() {
            mainParticles = null;
            subParticles = null;
            centerParticles = null;
        }

        public float Power {
            get {
                return chargingPower;
            }
            set {
                // At Power 0.5 the main system emits 35 per second with start speed -2.5, the sub
                // system emits 17.5 per second, and the center starts at size 0.9. The main speed
                // is negative and runs from -1 to -4 as charge rises.
                this.chargingPower = Mathf.Clamp(value, 0f, 1f);
                mainParticles.SetEmissionRate(20f + chargingPower * 30f);
                mainParticles.SetStartSpeed(-1f + chargingPower * -3f);
                
                subParticles.SetEmissionRate(10f + chargingPower * 15f);

                centerParticles.SetStartSize(0.8f + chargingPower * 0.5f);
            }
        }

        #region IPoolable Members
        public bool IsInPool {get; set;}
        public IPool LinkedPool {get; set;}
        
        public void Clear() {
            mainParticles.Stop();
            subParticles.Stop();
            centerParticles.Stop();
        }
        
        public void Init() {
            mainParticles.Play();
            subParticles.Play();
            centerParticles.Play();
        }

        GameObject IGameObjectDestroyable.gameObject
        {
            get { 
                return this.gameObject;
            }
        }

        #endregion
    }
}
