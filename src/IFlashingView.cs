/*
 * View whose flash amount and flash Color callers can both read and set.
 */
using UnityEngine;

namespace Evnonex {

public interface IFlashingView {
	float FlashAmount { get; set; }
	Color FlashColor { get; set; }
}

} // namespace Evnonex
