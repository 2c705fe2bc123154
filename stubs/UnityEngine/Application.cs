// Stand-in for UnityEngine.Application (Unity engine): paths, frame rate and Quit for the host.
using System;
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static string persistentDataPath { get; set; } = Path.GetFullPath(".data");
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// Only flags; Unity would quit the player.
        /// </summary>
        public static void Quit()
        {
            StandIn.Engine.QuitRequested = true;
        }
    }
}
