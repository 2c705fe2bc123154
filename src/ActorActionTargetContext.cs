using System;
using System.Collections.Generic;
using Evnonex.AiBoss;

namespace Evnonex
{
    /// <summary>
    /// The runners of an actor's actions, by action name, each with the sensor that must see a
    /// target for it. Entries are kept in priority order, highest first.
    /// </summary>
    public class ActorActionTargetContext : IDisposable
    {
        private struct Entry
        {
            public BattleActorActionModel model;
            public ActorMotionActionRunner runner;
            public ActorActionSensor sensor;
        }

        private Dictionary<string, ActorMotionActionRunner> runnerMap = new Dictionary<string, ActorMotionActionRunner>(StringComparer.Ordinal);
        private List<Entry> entries = new List<Entry>();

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
                var sensor = ActorMotionActionRunner.GetSensor(actor, elem.Value);
                if (sensor) sensor.detectMask = actor.DamageableEntityMask;

                context.runnerMap.Add(elem.Key, runner);
                context.entries.Add(new Entry() { model = elem.Value, runner = runner, sensor = sensor });
            }
            context.entries.Sort((a, b) => b.model.priority.CompareTo(a.model.priority));
            return context;
        }

        public ActorMotionActionRunner this[string name] => runnerMap[name];

        /// <summary>
        /// The target of the first action sensor that holds one, or null.
        /// </summary>
        public BattleEntity GetAnyTarget()
        {
            for (int i = 0, imax = entries.Count; i < imax; ++i)
            {
                var sensor = entries[i].sensor;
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
            for (int i = 0, imax = entries.Count; i < imax; ++i)
            {
                var entry = entries[i];
                if (entry.sensor && entry.sensor.HasTarget && entry.runner.ExecutableTime <= time)
                    return entry.runner;
            }
            return null;
        }

        public void Dispose()
        {
            foreach (var runner in runnerMap.Values)
                runner.Close();
            runnerMap.Clear();
            entries.Clear();
        }
    }
}
