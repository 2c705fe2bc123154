/*
 * Decides whether a Damage that hits a given Collider2D part is evaded.
 */
using UnityEngine;

namespace Evnonex {

public interface IEvasionable {
	bool TestEvasion(Damage damage, Collider2D hitpart);
}

} // namespace Evnonex
