/*
 * One step movement: a direction, an AnimationCurve, a speed, and a time the inspector limits to
 * 0.01 to 0.5 seconds.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace Evnonex {

[System.Serializable]
public struct StepData {

	public enum DirectionTypes {
		FORWARD,
		BACKWARD
	}

	public DirectionTypes dir;
	public AnimationCurve curve;
	public float speed;
	[Range(0.01f, 0.5f), SuffixLabel("sec", true)]
	public float time;
}

} // namespace Evnonex
