/*
 * Resizes hits on an ArtsWeaponView by a modifier that defaults to 1.
 */
using UnityEngine;

namespace Evnonex {
public interface IWeaponHitResizer {

	void Resize(ArtsWeaponView weapon_view, float mod = 1.0f);
}

} // namespace Evnonex
