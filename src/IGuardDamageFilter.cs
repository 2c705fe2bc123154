/*
 * Adjusts guard damage in place, since the float comes in by ref.
 */
namespace Evnonex {

public interface IGuardDamageFilter {
	void OnGuardDamage(ref float damage);
}

} // namespace Evnonex
