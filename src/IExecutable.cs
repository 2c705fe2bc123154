/*
 * Startable unit: Run returns a bool, and IsRunning exposes its current state.
 */
namespace Evnonex {

public interface IExecutable {
	bool IsRunning { get; }
	bool Run();
}

} // namespace Evnonex
