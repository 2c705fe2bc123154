/*
 * Exposes a read-only SpriteAtlas from Unity's U2D namespace to its callers.
 */
using UnityEngine;
using UnityEngine.U2D;

namespace Evnonex
{
public interface ISpriteAtlasFixer
{
	SpriteAtlas Atlas { get; }
}

} // namespace Evnonex
