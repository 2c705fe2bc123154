/*
 * Wave token kinds: NULL, four COMMAND_ entries, and SPAWN.
 */
namespace Evnonex {

public enum WaveTokenTypes
{
	NULL,
	COMMAND_DEFINE_SPAWNKEY,
	COMMAND_SPAWN_DELAY,
	COMMAND_WAIT_SEC,
	COMMAND_SET_ACTIVE_GATES,
	SPAWN
}

} // namespace Evnonex
