namespace Evnonex {

/// <summary>
/// No StringEnumConverter here, unlike most of the table enums.
/// </summary>
public enum SpawnFxSizes
{
	SMALL,
	MEDIUM,
	LARGE,
}

} // namespace Evnonex
