/*
 * Shared generic delegates for change notices, collider proxy callbacks and float estimates.
 */
namespace Evnonex
{
	public delegate void ChangedAction<SENDER, T>(SENDER sender, T oldvalue, T newvalue);

	public delegate void CollideProxyDelegate<T>(ColliderProxy<T> cproxy);
	public delegate float Estimate<T>(T obj);
}
