/*
 * Step moving kinds FW1 to FW4, BW1 to BW4, NONE or CUSTOM, serialized as names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evnonex {

[JsonConverter(typeof(StringEnumConverter))]
public enum MotionStepMovingTypes {
	NONE,
	FW1,
	FW2,
	FW3,
	FW4,
	BW1,
	BW2,
	BW3,
	BW4,
	CUSTOM
}

} // namespace Evnonex
