/*
 * Choice between stopping near the destination or continuing to the exact point.
 */
namespace Pathfinding {

public enum CloseToDestinationMode
{
	Stop,
	ContinueToExactDestination
}

} // namespace Pathfinding
