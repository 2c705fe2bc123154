/*
 * Exposes a Transform; the lowercase transform matches Unity's Component.transform property.
 */
using UnityEngine;

namespace Evnonex {
public interface IScaleModifier {

	Transform transform { get; }
}

} // namespace Evnonex
