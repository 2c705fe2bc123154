/*
 * Closable, time-updated object that reports through IsDead whether it is dead.
 */
namespace Evnonex {

public interface IMortal : IClosable, IUpdateTime
{
	bool IsDead { get; }
}

} // namespace Evnonex
