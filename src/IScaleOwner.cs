/*
 * Owns a CoValueVector3 scale and a flip value, applied by UpdateScaleNow, optionally forced.
 */
using UnityEngine;

namespace Evnonex {
public interface IScaleOwner
{
	CoValueVector3 GetCoScale();
	float RotateFlipX { get; set; }
	void UpdateScaleNow(bool force = false);
}

} // namespace Evnonex
