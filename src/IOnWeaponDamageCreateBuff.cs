/*
 * Buff hook that receives a newly created Damage through OnDamageCreated.
 */
namespace Evnonex {

public interface IOnWeaponDamageCreateBuff
{
	void OnDamageCreated(Damage d);
}

} // namespace Evnonex
