/*
 * Receives a 2D position offset through SetPositionOffset from its caller.
 */
using UnityEngine;

namespace Evnonex {

public interface IPositionOffsetCoworker {
	void SetPositionOffset(Vector2 offset);
}

}// namespace Evnonex
