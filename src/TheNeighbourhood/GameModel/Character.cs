/*
 * Holds a character's state as a change-notifying model, guarding each transition on the current
 * state and forwarding aim, fire and standby to its weapon. Once Dead, no method of this class
 * changes the state again.
 */
using SOLLETRO.Model;

namespace TheNeighbourhood.GameModel
{
    public class Character : AbstractModel
    {
        private CharacterState          _state;
        private string                  _name;
        private bool                    _isTurn;
        private bool                    _canSuicide;
        private TeamStructure           _structure;
        private Weapon                  _weapon;

        /// <summary>
        /// This constructor leaves Weapon null, so a weapon must be assigned before Aim, Fire or
        /// Standby.
        /// </summary>
        public Character() 
        {
            _state = CharacterState.Idle;
        }

        public Character( string name, Weapon weapon ) : this()
        {
            _name = name;
            _weapon = weapon;
        }

        public CharacterState State { get { return _state; } set { SetField( ref _state, value, () => this.State ); } }
        public bool IsTurn { get { return _isTurn; } set { SetField( ref _isTurn, value, () => this.IsTurn ); } }
        public bool CanSuicide { get { return _canSuicide; } set { SetField( ref _canSuicide, value, () => this.CanSuicide ); } }

        public string Name { get { return _name; } set { SetField( ref _name, value, () => this.Name ); } }
        public TeamStructure Structure { get { return _structure; } set { SetField( ref _structure, value, () => Structure ); } }
        public Weapon Weapon { get { return _weapon; } set { SetField( ref _weapon, value, () => Weapon ); } }

        /// <summary>
        /// Aim is refused while firing or dead, so after Fire the character must go through Standby
        /// before aiming again; the weapon is told only when the state changes.
        /// </summary>
        public bool Aim()
        {
            bool ret = false;

            if(State != CharacterState.Fire && State != CharacterState.Dead)
            {
                State = CharacterState.Aim;
                _weapon.Aim();

                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Returns false if the character is already firing, which stops a second shot until
        /// Standby resets the state.
        /// </summary>
        public bool Fire()
        {
            bool ret = false;

            if( State != CharacterState.Fire && State != CharacterState.Dead )
            {
                State = CharacterState.Fire;
                _weapon.Fire();

                ret = true;
            }

            return ret;
        }

        public void Taunt()
        {
            if( _state != CharacterState.Dead )
                State = CharacterState.Taunt;
        }

        /// <summary>
        /// Returns to IdleOnTurn during the player's turn and to Idle otherwise, and also puts the
        /// weapon on standby.
        /// </summary>
        public bool Standby()
        {
            bool ret = false;

            if( _state != CharacterState.Dead )
            {
                State = IsTurn ? CharacterState.IdleOnTurn : CharacterState.Idle;
                _weapon.Standby();

                ret = true;
            }

            return ret;
        }

        public void Suicide()
        {
            if( _state != CharacterState.Dead )
                State = CharacterState.Suicide;
        }

        /// <summary>
        /// Returns true only on the first death, so callers can react once.
        /// </summary>
        public bool Die()
        {
            bool ret = false;

            if( State != CharacterState.Dead )
            {
                State = CharacterState.Dead;
                ret = true;
            }

            return ret;
        }

        public void Dance()
        {
            if( _state != CharacterState.Dead )
                State = CharacterState.Dance;
        }

        public void Panic()
        {
            if( _state != CharacterState.Dead )
                State = CharacterState.Afraid;
        }

        public void Angry()
        {
            if( _state != CharacterState.Dead )
                State = CharacterState.Angry;
        }
    }
}
