/*
 * Bit flags for exceeded sides that combine; for example, TOP_OUT plus LEFT_OUT is 5.
 */
namespace Evnonex
{

[System.Flags]
public enum OutsideFlags
{
	NULL		= 0,
	TOP_OUT		= 1,
	BOTTOM_OUT	= 1 << 1,
	LEFT_OUT	= 1 << 2,
	RIGHT_OUT	= 1 << 3,
}

} // namespace Evnonex
