/*
 * Lifecycle states an ILivingObject reports through CurrentLivingState; NULL is the default zero
 * value.
 */
namespace Evnonex {

public enum LivingStates {
	NULL,
	INITIALIZED,
	LIVING,
	DYING,
	DIED,
}

} // namespace Evnonex
