/*
 * Decides a LightHitObject bounce off an HpUnit, giving new velocity and damage scale.
 */
using UnityEngine;

namespace Evnonex {

public interface IOverrideBounce {
	bool TryBounce(LightHitObject prj, HpUnit unit, out Vector2 newvelocity, out float damagescale);
}

} // namespace Evnonex
