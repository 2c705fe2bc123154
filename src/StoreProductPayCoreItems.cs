/*
 * Core-paid store product kinds, with NONE as the default zero value.
 */
namespace Evnonex
{
public enum StoreProductPayCoreItems {
	NONE,
	CORE3,
	CORE10,
	CORE30,
	POTION1,
}

} // namespace Evnonex
