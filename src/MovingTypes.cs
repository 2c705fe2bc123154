namespace Evnonex
{

/// <summary>
/// CONTROL is 0, the default.
/// </summary>
public enum MovingTypes {
	CONTROL,
	FORCE
}

} // namespace Evnonex
