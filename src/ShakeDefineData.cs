/*
 * Named shake settings grouped under one Odin BoxGroup: amplitude, frequency, duration and an
 * Interpolate ease type.
 */
using Sirenix.OdinInspector;

namespace Evnonex {

[System.Serializable]
public struct ShakeDefineData
{
	[BoxGroup("Shake")]
	public string name;

	[BoxGroup("Shake")]
	public float amplitude;
	
	[BoxGroup("Shake")]
	public float freq;
	
	[BoxGroup("Shake")]
	public float duration;
	
	[BoxGroup("Shake")]
	public Interpolate.EaseType easeType;
}

} // namespace Evnonex
