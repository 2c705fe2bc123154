/*
 * Drives this object's local position from a BasicMover created in Awake, through a coroutine
 * registered with the Scheduler. Setting Mode picks which BasicMover update routine the coroutine
 * calls, and Start registers the default FAST mode when nothing has been started yet. Each step
 * feeds the current position into the mover and writes back its result, so other code that moves
 * the transform is picked up on the next step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Evnonex;

namespace Evnonex
{
    public class ObjectMover : MonoBehaviour, IPoolable, IClearInit
    {
        public enum MoverUpdateModes
        {
            NORMAL,
            FAST,
            NOANGULAR
        }

        public BasicMover Mover{ get; protected set; }
        Scheduler.UpdateHandle handleUpdate;
        /// <summary>
        /// This is the backing field. Assigning it directly starts nothing; only the Mode setter
        /// registers a coroutine.
        /// </summary>
        MoverUpdateModes mode = MoverUpdateModes.FAST;

        public MoverUpdateModes Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                switch (mode)
                {
                    case MoverUpdateModes.NORMAL:
                        this.CO_Normal().StartSchedulerUpdate(ref handleUpdate);
                        break;

                    case MoverUpdateModes.FAST:
                        this.CO_Fast().StartSchedulerUpdate (ref handleUpdate);
                        break;

                    case MoverUpdateModes.NOANGULAR:
                        this.CO_Nonangular().StartSchedulerUpdate (ref handleUpdate);
                        break;
                }
            }
        }

        IEnumerator CO_Normal()
        {
            // The loop ends once OnDestroy sets Mover to null.
            while (Mover != null)
            {
                Mover.pos = this.transform.localPosition;
                // Only X and Y come from the mover; Z is carried over from the current position.
                this.transform.localPosition = Mover.UpdateTime(Time.deltaTime).ToXYN(this.transform.localPosition.z);
                yield return null;
            }
        }

        IEnumerator CO_Fast()
        {
            while (Mover != null)
            {
                Mover.pos = this.transform.localPosition;
                this.transform.localPosition = Mover.UpdateTimeFast(Time.deltaTime).ToXYN(this.transform.localPosition.z);
                yield return null;
            }
        }

        IEnumerator CO_Nonangular()
        {
            while (Mover != null)
            {
                Mover.pos = this.transform.localPosition;
                this.transform.localPosition = Mover.UpdateTimeNoAngular(Time.deltaTime).ToXYN(this.transform.localPosition.z);
                yield return null;
            }
        }

        void Awake()
        {
            Mover = new BasicMover ();
        }

        void Start()
        {
            // Skips registering when a Mode assignment before Start already produced a valid
            // handle.
            if (this.handleUpdate.IsInvalid)
                this.Mode = this.mode;
        }

        void OnDestroy()
        {
            Mover = null;
            handleUpdate.Dispose();
        }

        public bool IsInPool { get; set; }

        public IPool LinkedPool { get; set; }

        public void Clear()
        {
            // Stops the update while the object is pooled; the mover's state is reset separately
            // in Init.
            handleUpdate.Dispose();
        }

        public void Init()
        {
            Mover.Reset();
        }
    }
}
