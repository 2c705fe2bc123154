using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex.Effects
{
    /// <summary>
    /// Warns that an actor is about to strike: an alert sign blinks at pos, pointing along dir for
    /// FRONT, against it for REAR and to both sides for SIDE (FRONT when no direction is set). The
    /// signs follow the actor and go away after the level's time.
    /// </summary>
    public class ActorAlert : Mortal
    {
        public const string kALERT_PATH = "Fx/alert+fx";

        public Vector2 dir;
        public Vector2 pos;

        private BattleActor actor;
        private AlertTimingFlags flags;
        private readonly List<GameObject> signs = new List<GameObject>(2);

        public override void Close()
        {
            for (int i = 0; i < signs.Count; ++i)
                signs[i].SafeDestroy();
            signs.Clear();
            actor = null;
            base.Close();
        }

        public void Run(BattleActor actor, AlertTimingFlags flags)
        {
            this.actor = actor;
            this.flags = flags;
            Run();
        }

        /// <summary>
        /// LEVEL3 lasts 1 second, LEVEL2 0.6 and LEVEL1 (or no level) 0.3.
        /// </summary>
        public static float GetDuration(AlertTimingFlags flags)
        {
            if ((flags & AlertTimingFlags.LEVEL3) != 0) return 1f;
            if ((flags & AlertTimingFlags.LEVEL2) != 0) return 0.6f;
            return 0.3f;
        }

        protected override IEnumerator CO_Run()
        {
            bool front = (flags & AlertTimingFlags.FRONT) != 0;
            if ((flags & (AlertTimingFlags.FRONT | AlertTimingFlags.REAR | AlertTimingFlags.SIDE)) == 0)
                front = true;
            if (front) AddSign(dir);
            if ((flags & AlertTimingFlags.REAR) != 0) AddSign(-dir);
            if ((flags & AlertTimingFlags.SIDE) != 0)
            {
                AddSign(dir.Rotate(90f));
                AddSign(dir.Rotate(-90f));
            }

            // The signs keep their offset from the actor while it moves.
            Vector2 offset = actor != null ? pos - actor.WorldPosition2D : Vector2.zero;
            float endtime = Time.time + GetDuration(flags);
            while (Time.time < endtime)
            {
                if (actor != null && !actor.IsClosed)
                {
                    var p = actor.WorldPosition2D + offset;
                    for (int i = 0; i < signs.Count; ++i)
                        signs[i].transform.position = p.ToXYN(signs[i].transform.position.z);
                }
                yield return null;
            }

            for (int i = 0; i < signs.Count; ++i)
                signs[i].GetComponent<IAlert>()?.Alert(false);
            Kill();
        }

        private void AddSign(Vector2 d)
        {
            var go = Fx.SpawnResource(kALERT_PATH, pos);
            go.transform.SetRotation2D(d);
            go.GetComponent<IAlert>()?.Alert(true);
            signs.Add(go);
        }
    }
}
