/*
 * Visibility toggle whose Show and Hide take a duration in seconds and an optional completion
 * callback.
 */
using UnityEngine;

namespace Evnonex
{
public interface IVisible
{
	bool Visible { get; set; }
	void Show(float duration_sec, System.Action complete_callback = null);
	void Hide(float duration_sec, System.Action complete_callback = null);
}

} // namespace Evnonex
