namespace Evnonex {

public interface IDbModel : IClosable {
	/// <summary>
	/// GetDbKey gives the key the model is stored under.
	/// </summary>
	string GetDbKey();
}

} // namespace Evnonex
