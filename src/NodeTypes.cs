/*
 * Same names as StageLayerTypes but ordered differently, so casting between them by number
 * mismatches.
 */
namespace Evnonex {

public enum NodeTypes
{
	OBJECT,
	FX_UNDER,
	PROJECTILE,
	FX_OVER
}

} // namespace Evnonex
