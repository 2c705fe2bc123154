namespace Evnonex {

/// <summary>
/// Same shape as Func&lt;T, R&gt;.
/// </summary>
public delegate R ValueReturnAction<T, R>(T p);

} // namespace Evnonex
