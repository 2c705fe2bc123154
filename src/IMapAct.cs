/*
 * Closable act that raises DidRequestMove with a string argument.
 */
using System;

namespace Evnonex {

public interface IMapAct : IAct, IClosable {
	event System.Action<string> DidRequestMove;
}

} // namespace Evnonex
