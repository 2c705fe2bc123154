/*
 * Reference-counted object: Retain and Release adjust its count, and IsClosed reports closure.
 */
namespace Evnonex
{

public interface IReferenceCountable {

	bool IsClosed { get; }
	void RetainRefCount();
	void ReleaseRefCount();
}

} // namespace Evnonex
