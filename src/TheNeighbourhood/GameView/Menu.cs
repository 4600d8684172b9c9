/*
 * Shows the main menu. The development HUD is visible only when SOLLETRO.GameSetup.Environment is
 * DEVELOPMENT, and game creation is passed on to GameViewHandler.
 */
using UnityEngine;
using SOLLETRO;

namespace TheNeighbourhood.GameView
{
	
	public class Menu : GameBehaviour 
	{

		[SerializeField]
		GameViewHandler _gameViewHandler;

		[SerializeField]
		GameObject _developmentHUD;
		
		public Menu()
		{
		}
		
		public override void VAwake()
		{
			base.VAwake();
			
			_developmentHUD.SetActive( SOLLETRO.GameSetup.Environment == EnvironmentType.DEVELOPMENT );
		}

		public void CreateGame()
		{
			_gameViewHandler.CreateGame();
		}	
	}
}
