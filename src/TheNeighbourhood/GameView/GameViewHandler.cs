/*
 * Unity controller linking UI actions to the game logic. On awake it finds the GameLogicCommands
 * and GameLogicEvents objects in the scene, then passes the logic's model to GameViewStateHandler
 * and shows logic errors as popups. StartGame, Exit and Next set the animator's Fade flag and send
 * the command after TIME_BEFORE_COMMAND seconds. StartGame instead shows an error popup unless
 * every team of the current game has at least MIN_PLAYERS_PER_TEAM players.
 */
using System;
using System.Linq;
using UnityEngine;


using SOLLETRO;
using SOLLETRO.Utils;
using TheNeighbourhood.GameLogic;
using TheNeighbourhood.GameModel;

namespace TheNeighbourhood.GameView
{
	public class GameViewHandler : GameBehaviour
	{
		private const int MIN_PLAYERS_PER_TEAM = 1;

		public const float TIME_BEFORE_COMMAND = 0.5f;

		[SerializeField]
		private GameViewStateHandler _gameStateHandler;

		[SerializeField]
		private Transform _hud;
		[SerializeField]
		private ErrorPopup _popupErrorPrefab;
		
		private IGameLogicCommands _logicCommands;
		private IGameLogicEvents _logicEvents;

		[SerializeField]
		private Animator _animator;

		private ErrorPopup _currentError;


		public override void VAwake()
		{
			base.VAwake();

			// Both objects must exist in the scene when this awakes; FindObjectOfType returns null
			// otherwise and the subscription below throws.
			_logicCommands = FindObjectOfType<GameLogicCommands>();
			_logicEvents = FindObjectOfType<GameLogicEvents>();

			_logicEvents.ModelReady += OnModelReady;

			_logicEvents.ErrorOccured += OnErrorOccured;
		}

		public override void VStart()
		{
			base.VStart();

			// Fade starts cleared; the commands below set it before acting.
			_animator.SetBool("Fade", false);
		}

		public override void VUpdate()
		{
			base.VUpdate();

			CheckInput();
		}

		private void OnDestroy()
		{
			if (_logicEvents != null)
			{
				_logicEvents.ModelReady -= OnModelReady;
				_logicEvents.ErrorOccured -= OnErrorOccured;
			}
		}

		#region User Input

		public void CreateGame()
		{
			_logicCommands.CreateGame();
		}

		public void StartGame()
		{
			if (HasEnoughPlayers())
			{
				_animator.SetBool("Fade", true);
				TimerUtil.instance.CreateDelay(TIME_BEFORE_COMMAND, () =>
				{
					_logicCommands.StartGame();
				});
			}
			else
			{
				ShowException(new NotEnoughPlayersException(MIN_PLAYERS_PER_TEAM));
			}
		}

		public void Exit()
		{
			_animator.SetBool("Fade", true);
			TimerUtil.instance.CreateDelay(TIME_BEFORE_COMMAND, () =>
			{
				_logicCommands.Exit();
			});
		
		}

		public void Next()
		{
			_animator.SetBool("Fade", true);
			TimerUtil.instance.CreateDelay(TIME_BEFORE_COMMAND, () =>
			{
				_logicCommands.Next();
			});
		}
		#endregion User Input

		#region Internals
		private void CheckInput()
		{
			if (GameSetup.Environment == EnvironmentType.PRODUCTION)
				return;
		}
		#endregion Internals

		#region Logic Event Handlers
		private void OnModelReady(object sender, ModelReadyEventArgs e)
		{
			// Setting Model raises GameViewStateHandler.ModelChanged, which Creation uses to build
			// its setup screen.
			_gameStateHandler.Model = e.Model;
		}
		#endregion Logic Event Handlers

		private bool HasEnoughPlayers()
		{
			bool hasEnough = true;

			// Needs the model and its current game to be set. With a minimum of 1, any empty team
			// fails the check: teams with 2 and 0 players give false.
			foreach(Team team in _gameStateHandler.Model.CurrentGame.Teams)
            {
				if(team.Players.Count < MIN_PLAYERS_PER_TEAM)
                {
					hasEnough = false;
                }
            }

			return hasEnough;
		}

		#region Error handling

		private void ShowException(Exception exception)
		{
			// Only one popup is shown at a time; the previous one closes before the new one is
			// made.
			if (_currentError != null)
			{
				_currentError.Close();
			}

			_currentError = Instantiate(_popupErrorPrefab);
			// SetParent keeps the world transform here, so scale and position are reset relative
			// to the HUD afterwards.
			_currentError.transform.SetParent(_hud);
			_currentError.transform.localScale = Vector3.one;
			_currentError.transform.localPosition = Vector3.zero;

			_currentError.Message = exception.Message;

			GameManager.instance.RegisterBehaviour(_currentError.gameObject, true, true, true);
		}

		private void OnErrorOccured(object sender, ErrorOccuredEventArgs e)
		{
			ShowException(e.Exception);
		}

		#endregion Error handling
	}
}
