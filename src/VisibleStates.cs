/*
 * Visibility states, including the SHOWING and HIDING transitions, with NULL as the default zero
 * value.
 */
namespace Evnonex {

public enum VisibleStates 
{
	NULL,
	SHOWING,
	SHOWED,
	HIDING,
	HIDDEN,
}

} // namespace Evnonex
