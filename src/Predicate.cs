namespace Evnonex
{

/// <summary>
/// Inside Evnonex these shadow System.Predicate&lt;T&gt;, because types in the enclosing namespace
/// take precedence over imported ones.
/// </summary>
public delegate bool Predicate();
public delegate bool Predicate<A>(A a);
public delegate bool Predicate<A, T>(A a, T t);
public delegate bool Predicate<A, T, K>(A a, T t, K k);

} // namespace Evnonex
