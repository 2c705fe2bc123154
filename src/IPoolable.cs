/*
 * Pooled object that tracks its pool membership and linked IPool, and can Clear and Init.
 */
namespace Evnonex {

public interface IPoolable : IClearInit {
	bool IsInPool { get; set; }
	IPool LinkedPool { get; set; }
}

} // namespace Evnonex
