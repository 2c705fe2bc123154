/*
 * Followable object exposing its following position, a follow-up position and its Transform.
 */
using UnityEngine;

namespace Evnonex {
public interface ISerialFollowable
{
	Vector2 FollowingWorldPosition { get; }
	Vector2 GetFollowUpPosition();
	Transform transform { get; }
}

} // namespace Evnonex
