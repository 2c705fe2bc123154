using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evnonex
{
[JsonConverter(typeof(StringEnumConverter))] // enum string 타입 명시
public enum WeaponTypes
{
	/// <summary>
	/// NULL is 0, the default for an unset weapon type.
	/// </summary>
	NULL,
	FIST,
	GREATSWORD,
	SPEAR,
	DAGGER,
	REAPER,
	AXE,
	SWORD,
	STAFF
}

} // namespace Evnonex
