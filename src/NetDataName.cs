/*
 * An empty class with no members.
 */
namespace Evnonex {

	public class NetDataName {
	}
}
