using Newtonsoft.Json;

namespace Evnonex
{
	/// <summary>
	/// Toughness of an actor, filled from the defense table.
	/// </summary>
	public class ToughnessModel
	{
		[JsonProperty("max")] public float toughnessMax;
		[JsonProperty("dazy-recover")] public GeneralGrades dazyRecoverGrade;
	}
}
