/*
 * Callback names match Unity's MonoBehaviour visibility messages OnBecameVisible and
 * OnBecameInvisible.
 */
using UnityEngine;

namespace Evnonex
{
public interface IVisibleListener {
	void OnBecameInvisible();
	void OnBecameVisible();
}

} // namespace Evnonex
