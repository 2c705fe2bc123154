/*
 * Notified with the HeroInstanceDbModel whose equipped weapon changed.
 */
namespace Evnonex {

public interface IEquippedWeaponChangeListener {
	void OnEquippedWeaponChanged(HeroInstanceDbModel imodel);
}

} // namespace Evnonex
