namespace Evnonex {

/// <summary>
/// Marks a layered UI that hides the home top bar (souls, cores and back button) while it is the
/// top of the stack, because it brings its own buttons.
/// </summary>
public interface INoTopUI {
}

} // namespace Evnonex
