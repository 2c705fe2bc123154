/*
 * Delegates that take one argument by value and one or two by ref.
 */
namespace Evnonex {

public delegate void ValueReferenceAction<A, B>(A a, ref B b);
public delegate void ValueReferenceAction<A, B, C>(A a, ref B b, ref C c);

} // namespace Evnonex
