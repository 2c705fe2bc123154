/*
 * Owner of a tab group that can lock or unlock tab switching.
 */
namespace Evnonex {

public interface ITabGroupOwner {

	void SetTabGroupSwitchigLock(bool is_lock);
}

} // namespace Evnonex
