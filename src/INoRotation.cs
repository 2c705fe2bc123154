namespace Evnonex {

/// <summary>
/// Marks a hit object that is only flipped toward its direction, never rotated.
/// </summary>
public interface INoRotation {
}

} // namespace Evnonex
