/*
 * Layered UI piece: exposes its Canvas parts and IsBlocked, and raises RequestUiClose with a
 * result.
 */
using UnityEngine;

namespace Evnonex {

public interface ILayerableUi {
	event System.Action<LayeredUiReturnTypes, object> RequestUiClose;
	Canvas canvas { get; }
	CanvasGroup canvasGroup { get; }
	GameObject gameObject { get; }
	bool IsBlocked { get; set; }
}

} // namespace Evnonex
