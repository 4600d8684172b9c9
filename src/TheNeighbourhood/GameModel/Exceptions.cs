/*
 * Exceptions for model state checks: Game.Start throws NotEnoughPlayersException with its per-team
 * minimum, and Game.Next throws WrongStateException while the current round has not ended.
 */
using System;

namespace TheNeighbourhood.GameModel
{
    public class NotEnoughPlayersException : Exception
    {
        public NotEnoughPlayersException() : base( "Not enough players." ) { }
        public NotEnoughPlayersException(int minimumPlayersPerTeam) : base(String.Format("There must be at least {0} player per team.", minimumPlayersPerTeam)) { }
    }

    public class WrongStateException : Exception
    {
        public WrongStateException() { }
        public WrongStateException( string message ) : base( message ) { }
    }
}
