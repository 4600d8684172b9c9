/*
 * Declares the state enums of the application, a game, a round, characters, weapons, bullets,
 * powerups and structure materials, together with game modes and powerup types. In each enum the
 * first member is 0, so it is the value a default field holds.
 */
namespace TheNeighbourhood.GameModel
{
	public enum TheNeighbourhoodState { Menu, GameCreation, InGame }

	public enum GameState { Initialized, Started, Ended, Exit }

	public enum GameMode { Bo3, Bo5, Infinite }

	public enum RoundState { Initialized, Started, Ended, Cancelled }

	public enum CharacterState { Idle, IdleOnTurn, Aim, Fire, Taunt, Suicide, Dead, Dance, Afraid, Angry }

	public enum WeaponState { Standby, Reload, Aim, Fire }

	public enum BulletState { Ready, Launched, Landed, Destroyed, Failed, Discharged, Missed }

	public enum PowerupState { Available, Activated }

	public enum PowerupType { Aggressive, Defensive }

	public enum StructureMaterialState { Undamaged, Good, Damaged, Destroyed }
}
