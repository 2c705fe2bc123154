using System;
using System.Collections.Generic;

namespace Evnonex
{
    /// <summary>
    /// The runners of an actor's actions, by action name; each runner holds the sensor that must
    /// see a target for its action. The runners are also kept in priority order, highest first.
    /// </summary>
    public class ActorActionTargetContext : IDisposable
    {
        private Dictionary<string, ActorMotionActionRunner> runnerMap = new Dictionary<string, ActorMotionActionRunner>(StringComparer.Ordinal);
        private List<ActorMotionActionRunner> runners = new List<ActorMotionActionRunner>();

        /// <summary>
        /// One runner for every action of the actor's live model; each sensor detects what the
        /// actor may attack.
        /// </summary>
        public static ActorActionTargetContext Build(BattleActor actor)
        {
            var context = new ActorActionTargetContext();
            foreach (var elem in actor.LiveModel.Actions.actionMap)
            {
                var runner = elem.Value.runner.New();
                runner.Init(actor, elem.Value);
                if (runner.Sensor) runner.Sensor.detectMask = actor.DamageableEntityMask;

                context.runnerMap.Add(elem.Key, runner);
                context.runners.Add(runner);
            }
            context.runners.Sort((a, b) => b.Model.priority.CompareTo(a.Model.priority));
            return context;
        }

        public ActorMotionActionRunner this[string name] => runnerMap[name];

        /// <summary>
        /// The target of the first action sensor that holds one, or null.
        /// </summary>
        public BattleEntity GetAnyTarget()
        {
            for (int i = 0, imax = runners.Count; i < imax; ++i)
            {
                var sensor = runners[i].Sensor;
                if (sensor && sensor.HasTarget) return sensor.AnyTarget;
            }
            return null;
        }

        /// <summary>
        /// The highest priority action whose sensor holds a target and whose recast is over at
        /// time; actions without a sensor are never picked here.
        /// </summary>
        public ActorMotionActionRunner GetTargetedAction(float time)
        {
            for (int i = 0, imax = runners.Count; i < imax; ++i)
            {
                var runner = runners[i];
                if (runner.Sensor && runner.Sensor.HasTarget && runner.ExecutableTime <= time)
                    return runner;
            }
            return null;
        }

        public void Dispose()
        {
            foreach (var runner in runners)
                runner.Close();
            runnerMap.Clear();
            runners.Clear();
        }
    }
}
