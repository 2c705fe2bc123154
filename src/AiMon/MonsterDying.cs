/*
 * Runs once when a monster enters the dying state. It stops the actor's action controller, waits
 * two frames, and then releases or destroys the actor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex.AiMon
{
    public class MonsterDying : ActorAI
    {
        protected override void OnRun()
        {
            base.OnRun();
            StartJob(CO_Dying());
        }

        private IEnumerator CO_Dying()
        {
            var mon = Actor.GetComponent<MonsterUnit>();

            Actor.CachedActionController.Stop();

            yield return null;
            yield return null;

            Actor?.ReleaseOrDestroy();
        }
    }
}
