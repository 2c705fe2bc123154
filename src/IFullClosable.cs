/*
 * Closable object that raises WillClose with an object argument and reports IsClosed.
 */
using System;

namespace Evnonex {

public interface IFullClosable : IClosable  {
	event Action<object> WillClose;
	bool IsClosed { get; }
}

} // namespace Evnonex
