/*
 * Holds a settable SpriteAtlas, unlike ISpriteAtlasFixer, whose Atlas is read-only.
 */
using UnityEngine.U2D;

namespace Evnonex {

public interface ISpriteAtlasUser
{
	SpriteAtlas Atlas { get; set; }
}

} // namespace Evnonex
