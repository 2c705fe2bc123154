namespace Evnonex {

public interface IInitializable {
	/// <summary>
	/// Read-only; each implementer decides how and when it becomes initialized.
	/// </summary>
	bool IsInitialized { get; }
}

} // namespace Evnonex
