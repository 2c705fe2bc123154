/*
 * Receives a LayeredUiManager.UiReturn from a child UI through OnChildUiReturn.
 */
namespace Evnonex
{

public interface IUiReturnListener {
	void OnChildUiReturn(LayeredUiManager.UiReturn r);
}

} // namespace Evnonex
