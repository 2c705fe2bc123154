/*
 * Tells whether an AnimationEvent came from the state with the given short name hash.
 */
using Chronos;
using UnityAsync;
using UnityEngine;
using UnityEngine.UI;

namespace Evnonex
{
	public static class AnimatorExtension
	{
		public static bool IsState(this AnimationEvent e, int namehash)
		{
			return e.animatorStateInfo.shortNameHash == namehash;
		}
	}
}
