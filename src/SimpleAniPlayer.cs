using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using System.Collections;
namespace Evnonex
{
	/// <summary>
	/// Playback runs through a PlayableGraph rather than an AnimatorController, so Awake clears the
	/// controller and the component also acts as an IEnumerator that a coroutine can yield on until
	/// the clip ends.
	/// </summary>
	[RequireComponent(typeof(Animator))]
	public class SimpleAniPlayer : MonoBehaviour, IEnumerator
	{
		private Animator cachedAnimator;
		private PlayableGraph graph;
		private AnimationClipPlayable clipPlayable;
		private AnimationPlayableOutput output;

		public AnimationClip clip;

		public bool isAutoPlay;

		public AnimationClip Clip
		{
			get { return clip; }
			set
			{
				clip = value;
				if (clip != null)
				{
					// A new playable is created on every assignment, and a running graph is
					// restarted so that the new clip plays from its first frame.
					clipPlayable = AnimationClipPlayable.Create(graph, clip);
					if (graph.IsValid() && graph.IsPlaying())
					{
						Play();
					}
				}
			}
		}
		// Use this for initialization
		void Awake()
		{
			cachedAnimator = this.GetComponent<Animator>();
			// The controller is cleared and the speed set to zero so the Animator stays still
			// until Play drives it through the graph.
			cachedAnimator.runtimeAnimatorController = null;
			cachedAnimator.speed = 0;

			graph = PlayableGraph.Create();
            graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);

			output = AnimationPlayableOutput.Create(graph, "ani", cachedAnimator);

			if (clip != null)
			{
				clipPlayable = AnimationClipPlayable.Create(graph, clip);
			}
		}

		IEnumerator Start()
		{
			// Playing before the Animator reports isInitialized would start the graph too early,
			// so auto-play waits for it.
			yield return this.WaitUntil(() =>
			{
				return cachedAnimator.isInitialized;
			});
			if(isAutoPlay)
			{
				Play();
			}
		}

		void OnDestroy()
		{
			// The graph is not tied to the GameObject's lifetime, so it has to be destroyed here
			// by hand.
			graph.Destroy();
		}

		public float Duration
		{
			get;
			protected set;
		}

		/// <summary>
		/// Start playing from first frame if the clip playable is valid
		/// </summary>
		public void Play()
		{
			// Play always restarts: the graph is stopped first and both the root time and the clip
			// time go back to zero.
			Stop();
			if (!clipPlayable.IsValid())
            {
                return;
			}
			cachedAnimator.speed = 1;
            graph.GetRootPlayable(0).SetTime(0);
			clipPlayable.SetTime(0);
			// Duration is set only here, so the progress values below divide by zero until Play
			// has run once.
			Duration = clip.length;
			AnimationPlayableUtilities.Play(cachedAnimator, clipPlayable, graph);
        }

		/// <summary>
		/// Stop playable
		/// </summary>
		public void Stop()
		{
			if (graph.IsValid())
			{
				graph.Stop();
			}
		}

		/// <summary>
		/// Get graph playing progress
		/// </summary>
		public float GraphProgress
		{
			get { return (float)graph.GetRootPlayable(0).GetTime() / Duration; }
		}

		/// <summary>
		/// Get clip playing time
		/// </summary>
		public float ClipTime
		{
			get { return (float)clipPlayable.GetTime(); }
		}

		/// <summary>
		/// Get clip playing progress
		/// </summary>
		public float ClipProgress
		{
			get
			{
				return !clipPlayable.IsValid()
					? 0
					: (float)clipPlayable.GetTime() / Duration;
			}
		}

		/// <summary>
		/// Check whether clip is done or not
		/// </summary>
		public bool IsDone
		{
			get { return !clipPlayable.IsValid() || clipPlayable.GetTime() >= Duration; }
		}
		#region IEnumerator
		/// <summary>
		/// IEnumerator function that make it possible to use this player like a coroutine
		/// </summary>
		public bool MoveNext()
		{
			// MoveNext returns true while the clip is still running, so a yielding coroutine
			// resumes once time reaches Duration.
			if (!graph.IsValid())
			{
				return false;
			}
			return !this.IsDone;
		}

		public void Reset()
		{
			// cannot reset -> reset clip time
			if (this.graph.IsValid() && this.clipPlayable.IsValid())
			{
				clipPlayable.SetTime(0);
			}
		}

		public object Current
		{
			get
			{
				return clipPlayable;
			}
		}
		#endregion
	}
}
