/*
 * Takes a UnityEngine Color plus a float t from its caller through SetColor.
 */
using UnityEngine;

namespace Evnonex {

public interface IColorModer {
	void SetColor(Color c, float t);
}

} // namespace Evnonex
