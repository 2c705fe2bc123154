/*
 * Maps an incoming damage value to a filtered float value for the caller.
 */
namespace Evnonex {

public interface IDamageFilter {
	float FilteringDamage(float damage);
}

} // namespace Evnonex
