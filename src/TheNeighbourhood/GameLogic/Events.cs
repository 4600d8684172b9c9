/*
 * Event argument types; each stores the values given to its constructor behind public getters that
 * only the class can set.
 */
namespace TheNeighbourhood.GameLogic
{
    using Model = TheNeighbourhood.GameModel.TheNeighbourhood;
    using System;

    public class ModelReadyEventArgs : EventArgs
    {
        public ModelReadyEventArgs(Model model)
        {
            this.Model = model;
        }

        public Model Model { get; private set; }
    }

    public class ErrorOccuredEventArgs : EventArgs
    {
        public ErrorOccuredEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public class PlayerFiredEventArgs : EventArgs
    {
        /// <summary>
        /// isASuicide carries the firing player's suicide flag for the shot that made this bullet.
        /// </summary>
        public PlayerFiredEventArgs(BulletCtrl bulletCtrl, bool isASuicide)
        {
            this.BulletCtrl = bulletCtrl;
            this.IsASuicide = isASuicide;
        }

        public BulletCtrl BulletCtrl { get; private set; }
        public bool IsASuicide { get; private set; }
    }

    public class CurrentPlayerChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The character is passed alongside the player so listeners such as the camera can read
        /// its position at once.
        /// </summary>
        public CurrentPlayerChangedEventArgs(PlayerCtrl playerCtrl, CharacterCtrl characterCtrl)
        {
            this.PlayerCtrl = playerCtrl;
            this.CharacterCtrl = characterCtrl;
        }

        public PlayerCtrl PlayerCtrl { get; private set; }
        public CharacterCtrl CharacterCtrl { get; private set; }
    }
}
