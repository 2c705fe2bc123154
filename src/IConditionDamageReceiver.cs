/*
 * Applies an amount of condition damage of a given ConditionTypes and returns a float.
 */
namespace Evnonex {

public interface IConditionDamageReceiver {
	float ApplyConditionDamage(ConditionTypes type, float amount);
}

} // namespace Evnonex
