// Stand-in for Rewired.ReInput (Rewired input plug-in): the players, with no controller bound.
using System.Collections.Generic;

namespace Rewired
{
    public static class ReInput
    {
        public sealed class PlayerHelper
        {
            readonly Dictionary<int, Player> players = new Dictionary<int, Player>();

            internal PlayerHelper() { }

            /// <summary>
            /// Any id yields a player, unlike Rewired.
            /// </summary>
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
    }
}
