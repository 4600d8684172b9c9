/*
 * Neutral structure that counts the turns left before an explosion. The constructor stores one
 * more than it is given, so 3 becomes 4, and Reduce lowers the count by one with a change
 * notification.
 */
using SOLLETRO.Model;

namespace TheNeighbourhood.GameModel
{
	public class TheBigBangStructure : NeutralStructure
	{
		#region Fields
		private int _turnsBeforeExplosion;
		#endregion

		#region Constructors
		public TheBigBangStructure(int turnsBeforeExplosion)
		{
			_turnsBeforeExplosion = turnsBeforeExplosion + 1; //add one for uniformity
        }
		#endregion

		#region Public properties
		public int TurnsBeforeExplosion
		{
			get { return _turnsBeforeExplosion; }
			set { SetField(ref _turnsBeforeExplosion, value, () => TurnsBeforeExplosion); }
		}
		#endregion

		#region Public methods
		public void Reduce()
		{
			TurnsBeforeExplosion--;
		}
		#endregion
	}
}
