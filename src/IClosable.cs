namespace Evnonex {

/// <summary>
/// Shared teardown call, inherited by IDbModel, IPool, IMortal, IDamageEffect and others.
/// </summary>
public interface IClosable {
	void Close();
}

} // namespace Evnonex
