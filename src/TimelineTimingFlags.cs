/*
 * Flags enum holding a single bit, PAUSE, which equals 1.
 */
using System;

namespace Evnonex {

[Flags]
public enum TimelineTimingFlags {
	PAUSE = 1 << 0
}

} // namespace Evnonex
