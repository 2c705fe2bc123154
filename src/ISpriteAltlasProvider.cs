using UnityEngine;

namespace Evnonex
{
/// <summary>
/// Marks a component that hands a sprite atlas to the users that need one.
/// </summary>
public interface ISpriteAltlasProvider
{
}

} // namespace Evnonex
