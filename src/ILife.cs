/*
 * Mortal, closable, time-updated object that can also be killed on demand through Kill.
 */
namespace Evnonex {

public interface ILife : IMortal, IClosable, IUpdateTime
{
	void Kill();
}

} // namespace Evnonex
