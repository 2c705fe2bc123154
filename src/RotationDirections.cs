using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evnonex {

[JsonConverter(typeof(StringEnumConverter))]
public enum RotationDirections
{
	/// <summary>
	/// NONE is 0, the default.
	/// </summary>
	NONE,
	CW, // clockwise
	CCW // counter clockwise
}

} // namespace Evnonex
