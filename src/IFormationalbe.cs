/*
 * Has a settable 2D FormationPosition and a Formation call switched by a bool.
 */
using UnityEngine;

namespace Evnonex {
public interface IFormationalbe {
	Vector2 FormationPosition { get; set; }

	void Formation(bool active);
}

} // namespace Evnonex
