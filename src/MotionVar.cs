namespace Evnonex {

/// <summary>
/// The playing motion's context handed to runners with each timing event; runners only pass it
/// along.
/// </summary>
public class MotionVar {
}

} // namespace Evnonex
