namespace Evnonex {

/// <summary>
/// Commands for driving a living object's lifecycle.
/// </summary>
public enum LivingCommands {
	RUN,
	DIE,
	PREPARE_TO_DESTROY
}

} // namespace Evnonex
