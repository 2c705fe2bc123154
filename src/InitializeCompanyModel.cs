/*
 * An empty closable type whose Close does nothing.
 */
namespace Evnonex
{
	public class InitializeCompanyModel: IClosable {
		public void Close()
		{
		}
	}
	
}
