namespace Evnonex {
public enum StoreProductPayTypes
{
	/// <summary>
	/// CASH is 0, the default.
	/// </summary>
	CASH,
	CORE,
	AD
}

} // namespace Evnonex
