/*
 * Event argument classes carrying powerup, player join, player leave and round-end data; each
 * value is set once in its constructor and is read-only to subscribers.
 */
using System;

namespace TheNeighbourhood.GameModel
{
    public class HadAPowerupEventArgs : EventArgs
    {
        public HadAPowerupEventArgs( Powerup powerup )
        {
            Powerup = powerup;
        }

        public Powerup Powerup { get; private set; }
    }

    public class PlayerJoinEventArgs : EventArgs
    {
        public PlayerJoinEventArgs( Player player )
        {
            Player = player;
        }

        public Player Player { get; private set; }
    }

    public class PlayerLeftEventArgs : EventArgs
    {
        public PlayerLeftEventArgs( Player player, Team team )
        {
            Player = player;
            Team = team;
        }

        public Player Player { get; private set; }
        public Team Team { get; private set; }
    }

    public class RoundEndedEventArgs : EventArgs
    {
        /// <summary>
        /// Game ends its match when a round reports GameEnded as true.
        /// </summary>
        public RoundEndedEventArgs( Team victoriousTeam, Team otherTeam, bool gameEnded )
        {
            VictoriousTeam = victoriousTeam;
            OtherTeam = otherTeam;
            GameEnded = gameEnded;
        }

        public Team VictoriousTeam { get; private set; }
        public Team OtherTeam { get; private set; }
        public bool GameEnded { get; private set; }
    }
}
