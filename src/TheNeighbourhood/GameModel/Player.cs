/*
 * Player model that tracks team membership and a one-shot turn: aiming and firing are allowed only
 * during its turn and before it has fired, and each success raises Aimed or Fired.
 */
using SOLLETRO.Model;
using System;

namespace TheNeighbourhood.GameModel
{
    public class Player : AbstractModel
    {
        private string          _id;
        private string          _uid;

        private string          _nickname;
        private Color           _color;

        private Team            _team;

        private int             _progressionLevel;

        private bool            _isTurn;
        private bool            _canSuicide;
        private bool            _hasFired;

        private Character       _currentCharacter;

        public Player( string id )
        {
            _id = id;
        }

        public event EventHandler Fired;
        public event EventHandler Aimed;

        public string Id { get { return _id; } }
        public string UID { get { return _uid; } set { _uid = value; } }

        public string Nickname { get { return _nickname; } set { SetField( ref _nickname, value, () => this.Nickname ); } }
        public Color Color { get { return _color; } set { SetField( ref _color, value, () => this.Color ); } }

        public Team Team { get { return _team; } set { SetField( ref _team, value, () => this.Team ); } }

        public int ProgressionLevel { get { return _progressionLevel; } set { SetField( ref _progressionLevel, value, () => this.ProgressionLevel ); } }

        /// <summary>
        /// Setting true starts a turn and clears the fired flag. The current character gets the
        /// suicide flag and the turn state before this property notifies, so CurrentCharacter must
        /// be set first.
        /// </summary>
        public bool IsTurn { get { return _isTurn; } set { if ( value ) { _hasFired = false; } _currentCharacter.CanSuicide = _canSuicide; _currentCharacter.IsTurn = value; SetField( ref _isTurn, value, () => this.IsTurn ); } }

        public Character CurrentCharacter { get { return _currentCharacter; } set { SetField( ref _currentCharacter, value, () => this.CurrentCharacter ); } }

        public bool HasTeam { get { return _team != null; } }

        /// <summary>
        /// True only during the turn, after firing.
        /// </summary>
        public bool CanTrigger { get { return IsTurn && _hasFired; } }
        /// <summary>
        /// The getter also requires the turn, while the setter stores the raw flag; the character
        /// receives it when IsTurn is next set.
        /// </summary>
        public bool CanSuicide { get { return IsTurn && _canSuicide; } set { SetField( ref _canSuicide, value, () => this.CanSuicide ); } }

        /// <summary>
        /// Leaves any previous team before joining, so this method keeps a player in one team at a
        /// time.
        /// </summary>
        public void JoinTeam( Team team )
        {
            if( Team != null )
            {
                Team.RemovePlayer( this );
            }
            Team = team;
            team.AddPlayer( this );
        }

        public void LeaveTeam()
        {
            if( Team != null )
            {
                Team.RemovePlayer( this );
            }
            Team = null;
        }

        public bool Aim()
        {
            bool ret = false;

            // The character is asked only after the turn and fired checks pass, and it refuses
            // while firing or dead.
            if( !_hasFired && IsTurn && _currentCharacter.Aim() )
            {
                OnAimed();
                ret = true;
            }
            
            return ret;
        }
        public bool Fire()
        {
            bool ret = false;

            if( IsTurn && !_hasFired )
            {
                OnFired();
                ret = true;
            }

            return ret;
        }

        private void OnFired()
        {
            // The flag is set before Fired is raised, so handlers already see CanTrigger as true,
            // and a second Fire in this turn returns false.
            _hasFired = true;

            if( Fired != null )
            {
                Fired( this, EventArgs.Empty );
            }
        }

        private void OnAimed()
        {
            if( Aimed != null )
            {
                Aimed( this, EventArgs.Empty );
            }
        }
    }
}
