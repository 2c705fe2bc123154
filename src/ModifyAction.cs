/*
 * Delegates that edit a value in place through ref, optionally with a sender.
 */
namespace Evnonex {

public delegate void ModifyAction<T>(ref T v);
public delegate void ModifyAction<SENDER, T>(SENDER sender, ref T v);

} // namespace Evnonex
