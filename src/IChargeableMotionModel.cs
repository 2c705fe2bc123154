/*
 * Supplies two hit asset paths, one for normal hits and one for charged hits.
 */
namespace Evnonex {

public interface IChargeableMotionModel {
	AssetPath NormalHitPath { get; }
	AssetPath ChargedHitPath { get; }
}

} // namespace Evnonex
