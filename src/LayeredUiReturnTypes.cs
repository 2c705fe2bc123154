namespace Evnonex {

/// <summary>
/// CONFIRM is 0, the default value.
/// </summary>
public enum LayeredUiReturnTypes {
	CONFIRM,
	CANCEL
}

} // namespace Evnonex
