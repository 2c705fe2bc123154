/*
 * Passes each message unchanged to Unity's console through Debug.Log.
 */
namespace Evnonex
{
	public static class Debugx
	{
		public static void Log(string message)
		{
			UnityEngine.Debug.Log(message);
		}
	}
}
