/*
 * Runs a list of acts one after another. Start resets the position to the first act and starts it.
 * When an act raises Complete, the next act starts one scheduler frame later rather than inside
 * that act's callback. Once the position passes the last act, RunningAct is left null and
 * AllActsComplete fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
    public class SequenceActDirector : ClosableBase
    {
        public SequenceActDirector()
        {
            Acts = new List<IAct>();
        }

        public event Action AllActsComplete;

        public List<IAct> Acts { get; protected set; }

        public override void ClearEvent()
        {
            AllActsComplete = null;
            base.ClearEvent();
        }

        protected override void DoClose()
        {
            if (null != Acts)
            {
                Acts.CloseItems();
            }

            Acts = null;
            RunningAct = null;
        }

        public IAct RunningAct { get; protected set; }

        int actIndex;

        public void Start()
        {
            actIndex = 0;

            InternalStartAct();
        }

        void InternalStartAct()
        {
            RunningAct = null;

            if (actIndex > Acts.LastIndex())
            {
                AllActsComplete?.Invoke();
                return;
            }

            var act = Acts[actIndex];

            act.Complete += Act_Complete;
            act.Start();

            RunningAct = act;
        }

        void Act_Complete(IAct act)
        {
            // Deferring through Scheduler.NextFrame lets the finished act return from its Complete
            // call before the following act starts.
            Scheduler.NextFrame(() =>
            {
                actIndex++;

                InternalStartAct();
            });
        }
    }
}
