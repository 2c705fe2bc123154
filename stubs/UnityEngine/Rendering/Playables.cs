// Stand-in for UnityEngine.Playables and UnityEngine.Animations (Unity engine): a playable graph
// whose playables keep a clock that runs on game time while the graph plays; clips are not
// evaluated.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { GameTime }

    public class PlayableAsset : ScriptableObject
    {
        /// Seconds the asset plays; an asset that does not say lasts for ever, as in Unity.
        public virtual double duration { get { return double.PositiveInfinity; } }
    }

    /// The state behind a Playable handle.
    internal sealed class PlayableNode
    {
        public PlayableGraph.GraphNode graph;
        public double time;
        public float syncedAt;

        public double GetTime()
        {
            Sync();
            return time;
        }

        public void SetTime(double value)
        {
            Sync();
            time = value;
        }

        /// Brings the clock up to game time, counting only the time the graph has been playing.
        public void Sync()
        {
            float now = Time.time;
            if (graph.playing && !graph.destroyed) { time += now - syncedAt; }
            syncedAt = now;
        }
    }

    public struct Playable
    {
        internal readonly PlayableNode node;

        internal Playable(PlayableNode node) { this.node = node; }

        public bool IsValid() { return node != null && !node.graph.destroyed; }

        /// Seconds since the start of the playable; an invalid one reads 0.
        public double GetTime() { return IsValid() ? node.GetTime() : 0d; }

        public void SetTime(double value) { if (IsValid()) { node.SetTime(value); } }
    }

    public struct PlayableGraph
    {
        internal sealed class GraphNode
        {
            public bool playing;
            public bool destroyed;
            public DirectorUpdateMode mode = DirectorUpdateMode.GameTime;
            public readonly List<PlayableNode> roots = new List<PlayableNode>();
        }

        internal readonly GraphNode node;

        PlayableGraph(GraphNode node) { this.node = node; }

        public static PlayableGraph Create() { return new PlayableGraph(new GraphNode()); }

        public bool IsValid() { return node != null && !node.destroyed; }

        public bool IsPlaying() { return IsValid() && node.playing; }

        public void SetTimeUpdateMode(DirectorUpdateMode value) { if (IsValid()) { node.mode = value; } }

        public void Play() { SetPlaying(true); }

        public void Stop() { SetPlaying(false); }

        public void Destroy()
        {
            if (!IsValid()) { return; }
            SetPlaying(false);
            node.destroyed = true;
            node.roots.Clear();
        }

        /// The index-th playable with no parent; each clip playable stays a root here.
        public Playable GetRootPlayable(int index)
        {
            return IsValid() && index >= 0 && index < node.roots.Count ? new Playable(node.roots[index]) : default(Playable);
        }

        internal Playable AddPlayable()
        {
            var p = new PlayableNode { graph = node, syncedAt = Time.time };
            node.roots.Add(p);
            return new Playable(p);
        }

        void SetPlaying(bool value)
        {
            if (!IsValid() || node.playing == value) { return; }
            foreach (PlayableNode p in node.roots) { p.Sync(); }
            node.playing = value;
        }
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;

    public struct AnimationClipPlayable
    {
        readonly Playable playable;

        AnimationClipPlayable(Playable playable) { this.playable = playable; }

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            return graph.IsValid() ? new AnimationClipPlayable(graph.AddPlayable()) : default(AnimationClipPlayable);
        }

        public bool IsValid() { return playable.IsValid(); }
        public double GetTime() { return playable.GetTime(); }
        public void SetTime(double value) { playable.SetTime(value); }

        public static implicit operator Playable(AnimationClipPlayable p) { return p.playable; }
    }

    public struct AnimationPlayableOutput
    {
        readonly PlayableGraph graph;
        readonly Animator target;

        AnimationPlayableOutput(PlayableGraph graph, Animator target)
        {
            this.graph = graph;
            this.target = target;
        }

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            return new AnimationPlayableOutput(graph, target);
        }
    }

    public static class AnimationPlayableUtilities
    {
        /// Connects the playable to the animator and plays the graph.
        public static void Play(Animator animator, Playable playable, PlayableGraph graph)
        {
            AnimationPlayableOutput.Create(graph, "AnimationClip", animator);
            graph.Play();
        }
    }
}
