/*
 * Decides whether a LightHitObject projectile should hit a given HpUnit.
 */
namespace Evnonex {

public interface IOverrideHit {
	bool ShouldHit(LightHitObject prj, HpUnit unit);
}

} // namespace Evnonex
