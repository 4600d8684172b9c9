/*
 * Joins a Player model to the CharacterCtrl of its current character. Each action first asks the
 * model (CanTrigger, CanSuicide, Aim(), Fire()) and drives the character only if the model allows
 * it. Setting Model subscribes to its PropertyChanged, and a CurrentCharacter change looks up the
 * new character controller and clears the suicide flag. A successful Aim raises Aimed, and a Fire
 * that yields a bullet raises Fired with that bullet and the flag; CameraCtrl listens to both.
 */
namespace TheNeighbourhood.GameLogic
{
    using TheNeighbourhood.GameModel;
    using System;
    using System.ComponentModel;
    using SOLLETRO;
    using SOLLETRO.Model;
    using UnityEngine;
    using Color = UnityEngine.Color;

    public class PlayerCtrl : GameBehaviour, IModelCtrl
    {
        private Player _model;
        /// <summary>
        /// Set by Suicide, reported with the next Fired event, and cleared when the current
        /// character changes.
        /// </summary>
        private bool _suicide;
        private CharacterCtrl _characterCtrl;

        public event EventHandler<PlayerFiredEventArgs> Fired;

        public event EventHandler Aimed;

        public Color Color
        {
            get
            {
                return ColorUtils.ModelToUnityColor(this._model.Color);
            }
        }

        public Player Model
        {
            get
            {
                return this._model;
            }
            set
            {
                this._model = value;
                // OnDestroy detaches only from the model assigned last.
                this._model.PropertyChanged += this.OnModelPropertyChanged;
            }
        }

        public CharacterCtrl CharacterCtrl
        {
            get
            {
                return this._characterCtrl;
            }
        }

        private void OnDestroy()
        {
            if (this._model != null) {
                this._model.PropertyChanged -= this.OnModelPropertyChanged;
            }
        }

        public AbstractModel GetModel()
        {
            return this.Model;
        }

        public void Trigger()
        {
            if (this._model.CanTrigger) {
                this._characterCtrl.Trigger();
            }
        }

        public void Suicide()
        {
            if (this._model.CanSuicide) {
                this._suicide = true;
                this._characterCtrl.Suicide();
            }
        }

        public void Aim(float angle, float power)
        {
            if (this._model.Aim()) {
                this._characterCtrl.Aim(angle, power);
                this.OnAimed();
            }
        }

        public void Fire()
        {
            if (this._model.Fire()) {
                var bulletCtrl = this._characterCtrl.Fire();
                // No Fired event is raised when the character returns no bullet, even if the model
                // accepted Fire.
                if (bulletCtrl != null) {
                    var args = new PlayerFiredEventArgs(bulletCtrl, this._suicide);
                    this.OnFired(args);
                }
            }
        }

        public void Standby(bool shootCancelled)
        {
            // Unlike the other actions, this one goes to the character without asking the model
            // first.
            this._characterCtrl.Standby(shootCancelled);
        }

        public void JoinTeam(Team team)
        {
            this._model.JoinTeam(team);
        }

        public void LeaveTeam()
        {
            this._model.LeaveTeam();
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == AbstractModel.GetPropertyName(() => this._model.CurrentCharacter)) {
                // The character controller is looked up again each time the model switches
                // characters, so actions always drive the current one.
                this._characterCtrl = TheNeighbourhoodCtrl.FindSingleControllerOf<Character, CharacterCtrl>(this._model.CurrentCharacter);
                this._suicide = false;
            }
        }

        private void OnAimed()
        {
            if (this.Aimed != null) {
                this.Aimed(this, EventArgs.Empty);
            }
        }

        private void OnFired(PlayerFiredEventArgs args)
        {
            if (this.Fired != null) {
                this.Fired(this, args);
            }
        }
    }
}
