/*
 * Three time scale levels, LOW, NORMAL and HIGH, with LOW as zero.
 */
using UnityEngine;

namespace Evnonex {
public enum TimeScaleLevel {
	LOW, NORMAL, HIGH
}

}// namespace Evnonex
