/*
 * Delegates receiving one or two arguments by ref, so they can change them.
 */
namespace Evnonex
{

public delegate void ReferenceAction<T>(ref T p);
public delegate void ReferenceAction<T, K>(ref T t, ref K k);

} // namespace Evnonex
