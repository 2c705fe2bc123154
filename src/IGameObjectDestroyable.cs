/*
 * The lowercase gameObject property lets any Unity Component implement this without extra code.
 */
using UnityEngine;

namespace Evnonex {

public interface IGameObjectDestroyable {
	GameObject gameObject { get; }
}

} // namespace Evnonex
