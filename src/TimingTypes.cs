/*
 * Timing kinds with explicit numbers 0 to 4, so reordering them keeps their values.
 */
namespace Evnonex
{

public enum TimingTypes
{
	HIT = 0,
	HIT_TOGGLE = 1,
	ALERT = 2,
	TIMELINE = 3,
	CUSTOM = 4,
}

} // namespace Evnonex
