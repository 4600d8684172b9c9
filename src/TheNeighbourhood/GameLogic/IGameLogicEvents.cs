using System;

namespace TheNeighbourhood.GameLogic
{
    /// <summary>
    /// The events that the game logic raises for the views
    /// </summary>
    public interface IGameLogicEvents
    {
        event EventHandler<ModelReadyEventArgs> ModelReady;
        event EventHandler<ErrorOccuredEventArgs> ErrorOccured;
    }
}
