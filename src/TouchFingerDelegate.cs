/*
 * Touch callbacks for a TouchFinger, one of which also passes whether it was a tap.
 */
namespace Evnonex {

public delegate void TouchFingerDelegate(TouchFinger finger);
public delegate void TouchFingerTapDelegate(TouchFinger finger, bool is_tap);

} // namespace Evnonex
