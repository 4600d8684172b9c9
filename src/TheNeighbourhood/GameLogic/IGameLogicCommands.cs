namespace TheNeighbourhood.GameLogic
{
    /// <summary>
    /// The commands that the views give to the game logic
    /// </summary>
    public interface IGameLogicCommands
    {
        void CreateGame();
        void StartGame();
        void Exit();
        void Next();
    }
}
