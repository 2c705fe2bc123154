namespace Evnonex {

/// <summary>
/// NULL is 0 and means neither on nor off.
/// </summary>
public enum OnOffStates {
	NULL,
	ON,
	OFF
}

} // namespace Evnonex
