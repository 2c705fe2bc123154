/*
 * Bit flags for blocked sides, with four edges and four corners each holding one bit.
 */
using UnityEngine;

namespace Evnonex {
[System.Flags]
public enum SideBlockFlags {
	NONE				= 0,
	UPPER				= 1 << 0,
	LEFT				= 1 << 1,
	RIGHT				= 1 << 2,
	DOWN				= 1 << 3,
	UPPER_LEFT			= 1 << 4,
	UPPER_RIGHT			= 1 << 5,
	DOWN_LEFT			= 1 << 6,
	DOWN_RIGHT			= 1 << 7,
	/// <summary>
	/// Composite masks rather than single bits; for example, UPPER_LEFT_INVALID is UPPER plus LEFT,
	/// which is 3.
	/// </summary>
	UPPER_LEFT_INVALID	= UPPER | LEFT,
	UPPER_RIGHT_INVALID	= UPPER | RIGHT,
	DOWN_LEFT_INVALID	= DOWN | LEFT,
	DOWN_RIGHT_INVALID	= DOWN | RIGHT,
}

} // namespace Evnonex
