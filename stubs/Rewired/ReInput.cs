// Stand-in for Rewired.ReInput (Rewired input plug-in): the players and, in place of devices, the
// values the host feeds for each action.
using System.Collections.Generic;

namespace Rewired
{
    public static class ReInput
    {
        public sealed class PlayerHelper
        {
            readonly Dictionary<int, Player> players = new Dictionary<int, Player>();

            internal PlayerHelper() { }

            public Player GetPlayer(int playerId)
            {
                if (!players.TryGetValue(playerId, out Player player))
                {
                    player = new Player();
                    players.Add(playerId, player);
                }
                return player;
            }
        }

        public static PlayerHelper players { get; } = new PlayerHelper();

        /// Sets the value of an action of player 0, as its bound device would (axes -1..1, buttons
        /// 0 released / 1 pressed). The value holds until set again and is seen from the next frame on.
        public static void SetActionForHost(int actionId, float value)
        {
            players.GetPlayer(0).SetActionValue(actionId, value);
        }
    }
}
