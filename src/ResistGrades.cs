/*
 * Resistance grades S through D, serialized by Json.NET as their names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evnonex {
[JsonConverter(typeof(StringEnumConverter))]
public enum ResistGrades
{
	S,
	A,
	B,
	C,
	D
}

} // namespace Evnonex
