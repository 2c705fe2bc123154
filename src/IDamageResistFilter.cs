/*
 * Filters a damage amount by its DamageTypes and returns the adjusted float.
 */
namespace Evnonex {

public interface IDamageResistFilter {
	float FilteringDamage(DamageTypes type, float amount);
}

} // namespace Evnonex
