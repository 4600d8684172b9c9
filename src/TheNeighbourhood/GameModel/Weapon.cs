/*
 * Weapon model whose State moves between Standby, Reload, Aim and Fire through its methods, each
 * change going through SetField. Reload stores the bullet that Fire then marks as Launched.
 */
using SOLLETRO.Model;

namespace TheNeighbourhood.GameModel
{
	public class Weapon : AbstractModel
	{
		private WeaponState _state;
		private string _name;
		private string _description;
		private Bullet _bullet;
		private bool _boosted;

		#region Constructors
		public Weapon()
		{
			// Every weapon starts in Standby; the two-argument constructor chains here first.
			_state = WeaponState.Standby;
		}

		public Weapon(string name, string description) : this()
		{
			_name           = name;
			_description    = description;
		}

		#endregion Constructors

		#region Properties
		public WeaponState State
        {
			get                   {	return _state;				}
            set                   { SetField(ref _state, value, () => State); }
        }

		public bool Boosted
		{
			get 					{ return _boosted; }
			set 					{ SetField(ref _boosted, value, () => Boosted ); }
		}

		public string Name
        {
			get                   { return _name;				}
        }
		
		public string Description
        {
			get                   { return _description;		}
        }	
		
		public Bullet Bullet
        {
			get                   { return _bullet;				}
			set                   { SetField(ref _bullet, value, () => Bullet);			}
        }
		#endregion Properties

		#region Methods
		public void Standby()
		{
			State = WeaponState.Standby;
		}

		/// <summary>
		/// Accepted from any state, always returns true and replaces any previous Bullet.
		/// </summary>
		public bool Reload(Bullet bullet)
        {
			State   = WeaponState.Reload;
			Bullet  = bullet;

			return true;
        }

		public bool Aim()
		{
			// Aiming is refused only while in Fire; from any other state the weapon switches to
			// Aim.
			if (State != WeaponState.Fire)
            {
				State = WeaponState.Aim;
				return true;
			}

			return false;
		}

		public bool Fire()
		{
			State = WeaponState.Fire;
			// Needs a Bullet set by Reload; with a null Bullet this line throws
			// NullReferenceException.
			Bullet.State = BulletState.Launched;
			return true;
		}
		#endregion Methods
	}
}
