/*
 * Weapon actor AI hooks: an evasion test for a Damage, and a notice before arts begin.
 */
using UnityEngine;

namespace Evnonex {

public interface IWeaponActorAI {

	bool TestEvasion(Damage damage, Collider2D part);
	void OnArtsWillBegin();
}

} // namespace Evnonex
