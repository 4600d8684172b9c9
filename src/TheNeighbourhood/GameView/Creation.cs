/*
 * Unity screen for setting up a game. On GameViewStateHandler.ModelChanged it subscribes to the
 * top-level model, the current game and each team, fills the mode labels, colours and names the
 * structure selectors and banners, and builds the player lists. Any Players change on the model or
 * a team rebuilds all three lists from scratch. Left and right input move between structure
 * selectors, up and down cycle the selected one, and each selector's StructureChanged writes the
 * chosen name into the game. StartGame hands off to GameViewHandler after a short delay, and
 * OnDestroy removes the subscriptions.
 */
using SOLLETRO;
using SOLLETRO.Model;
using SOLLETRO.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using TheNeighbourhood.GameModel;
using UnityEngine;
using UnityEngine.UI;

namespace TheNeighbourhood.GameView
{
	public class Creation : GameBehaviour
	{
		[SerializeField]
		private GameViewHandler _gameViewHandler;
		[SerializeField]
		private GameObject _developmentHUD;
		[SerializeField]
		private Animator _animator;

		private TheNeighbourhood.GameModel.TheNeighbourhood _model;
		private Game _gameModel;

		[SerializeField]
		private Text _gameMode;

		[SerializeField]
		private Text _mirroredMode;
		[SerializeField]
		private GameObject _mirroredOn;
		[SerializeField]
		private GameObject _mirroredOff;
		[SerializeField]
		private Text _highLatencyMode;
		[SerializeField]
		private GameObject _latencyOn;
		[SerializeField]
		private GameObject _latencyOff;

		#region Team and players selection

		[SerializeField]
		private PlayerListItem _listItemPrefab;

		[SerializeField]
		private Text _teamABannerText;
		[SerializeField]
		private Text _teamBBannerText;

		[SerializeField]
		private Transform _teamAPlayers;
		[SerializeField]
		private Transform _teamBPlayers;
		[SerializeField]
		private Transform _teamLessPlayers;

		#endregion Team and players selection

		#region Structures

		[SerializeField]
		private StructureSelector[] _selectors;
		private StructureSelector _currentSelector;
		/// <summary>
		/// Write-only. It deselects the previous selector before selecting the new one; the value
		/// must be non-null.
		/// </summary>
		private StructureSelector CurrentSelector
		{
			set
			{
				if (_currentSelector != null)
				{
					_currentSelector.IsSelected = false;
				}

				_currentSelector = value;
				_currentSelector.IsSelected = true;
			}
		}

		#endregion Structures

		private Team _teamModelA, _teamModelB;

		/// <summary>
		/// Players whose entry animation has already played. The list only grows, so rebuilding the
		/// lists does not replay the animation for them.
		/// </summary>
		private IList<Player> _activatedPlayers;

		#region GameBehaviour
		public override void VAwake()
		{
			base.VAwake();

			// A static event holds on to its handlers, so this subscription is paired with the
			// removal in OnDestroy.
			GameViewStateHandler.ModelChanged += OnModelChanged;
			_developmentHUD.SetActive(GameSetup.Environment == EnvironmentType.DEVELOPMENT);

			_activatedPlayers = new List<Player>();

			// Needs at least one selector; the first one starts as the current selection.
			CurrentSelector = _selectors[0];
			foreach (StructureSelector structureSelector in _selectors)
			{
				structureSelector.StructureChanged += OnStructureSelectedHandler;
			}
		}

		private void OnDestroy()
		{
			GameViewStateHandler.ModelChanged -= OnModelChanged;

			#region Unsubscribe from game events
			if(_model != null)
            {
				_model.PropertyChanged -= OnModelPropertyChanged;
			}

			if (_gameModel != null)
			{
				_gameModel.PropertyChanged -= OnGamePropertyChanged;

				foreach (Team team in _gameModel.Teams)
				{
					team.PropertyChanged -= OnTeamPropertyChanged;
				}
			}
			#endregion Unsubscribe from game events

			foreach (StructureSelector structureSelector in _selectors)
			{
				structureSelector.StructureChanged -= OnStructureSelectedHandler;
			}
		}
		#endregion GameBehaviour

		public void StartGame()
		{
			// Waits 0.5 s, then calls GameViewHandler.StartGame, which does its own player-count
			// check.
			TimerUtil.instance.CreateDelay(0.5f, () =>
			{
				_gameViewHandler.StartGame();
			});
		}

		#region Structures
		public void ShowStructuresSelection()
        {
			_animator.SetBool("Structures", true);
		}
		public void HideStructuresSelection()
		{
			_animator.SetBool("Structures", false);
		}

		#region User Input
		public void StructuresLeft()
        {
			int index = Array.IndexOf(_selectors, _currentSelector);
			
			// Stops at the ends instead of wrapping. For example, index 0 becomes -1, which fails
			// the test, so the selection stays put.
			if (--index > -1)
				CurrentSelector = _selectors[index];
		}

		public void StructuresRight()
		{
			int index = Array.IndexOf(_selectors, _currentSelector);
			
			// For example, with 3 selectors at index 2, ++index gives 3, which is not below 3, so
			// the selection stays.
			if (++index < _selectors.Length)
				CurrentSelector = _selectors[index];
		}

		public void StructuresUp() => _currentSelector.Next();

		public void StructuresDown() => _currentSelector.Previous();
		#endregion User Input
		#endregion Structures

		#region Event Handlers
		private void OnModelChanged(object sender, ModelChangedEventArgs e)
		{
			_model = e.Model;
			_model.PropertyChanged += OnModelPropertyChanged;

			_gameModel = e.Model.CurrentGame;
			// With no current game, setup stops after the model subscription, leaving labels and
			// lists untouched.
			if (_gameModel == null)
				return;

			#region Subscribe to game model events
			_gameModel.PropertyChanged += OnGamePropertyChanged;

			foreach (Team team in _gameModel.Teams)
			{
				team.PropertyChanged += OnTeamPropertyChanged;
			}
			#endregion Subscribe to game model events

			SetGameMode();
			SetLatencyMode();
			SetMirrorMode();

			// Requires at least two teams and three selectors. Selectors 0 and 2 take the team
			// colours, and selector 1 keeps its own.
			_teamModelA = _gameModel.Teams[0];
			_teamModelB = _gameModel.Teams[1];
			_selectors[0].BaseColor = _teamModelA.Color.ModelToUnityColor();
			_selectors[0].IsSelected = true;
            _selectors[2].BaseColor = _teamModelB.Color.ModelToUnityColor();

			_teamABannerText.text = _teamModelA.Name;
			_teamBBannerText.text = _teamModelB.Name;

			SetTeams();
		}

		private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == AbstractModel.GetPropertyName(() => _model.Players))
            {
				SetTeams();
			}
        }

		private void OnTeamPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// _teamModelA is used only to produce the property name. The handler is attached to
			// every team, so a Players change on either team triggers a rebuild.
			if (e.PropertyName == AbstractModel.GetPropertyName(() => _teamModelA.Players))
			{
				SetTeams();
			}
		}

		private void OnGamePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == AbstractModel.GetPropertyName(() => _gameModel.GameMode))
            {
				SetGameMode();
            }
			else if(e.PropertyName == AbstractModel.GetPropertyName(() => _gameModel.LatencyMode))
            {
				SetLatencyMode();
			}
			else if (e.PropertyName == AbstractModel.GetPropertyName(() => _gameModel.MirrorMode))
			{
				SetMirrorMode();
			}
		}
		#endregion Event Handlers

		#region Internals
		private void SetGameMode()
        {
			// "Best of 3" is the label for every mode other than Bo5 and Infinite.
			string modeText = "Best of 3";

			switch (_gameModel.GameMode)
			{
				case GameMode.Bo5:
					modeText = "Best of 5";
					break;

				case GameMode.Infinite:
					modeText = "Infinite";
					break;

				default:
					break;
			}

			_gameMode.text = modeText;
		}

		private void SetLatencyMode()
        {
            _highLatencyMode.text = $"Stream mode: {(_gameModel.LatencyMode ? "yes" : "no")}";
			
			_latencyOff.SetActive(!_gameModel.LatencyMode);
			_latencyOn.SetActive(_gameModel.LatencyMode);
		}

		private void SetMirrorMode()
		{
			_mirroredMode.text = $"Mirror mode: {(_gameModel.MirrorMode ? "yes" : "no")}";

			_mirroredOff.SetActive(!_gameModel.MirrorMode);
			_mirroredOn.SetActive(_gameModel.MirrorMode);
		}

		private void SetTeams()
		{
			// Unity defers Destroy to the end of the frame, so old entries stay in the containers
			// for the rest of this frame alongside the new ones.
			CleanTeam(_teamAPlayers);
			CleanTeam(_teamBPlayers);
			CleanTeam(_teamLessPlayers);

			if (_teamModelA != null)
			{
				SetPlayersToTeam(_teamModelA.Players, _teamAPlayers);
			}

			if (_teamModelB != null)
			{
				SetPlayersToTeam(_teamModelB.Players, _teamBPlayers);
			}

			// Only teamless players are listed here; players with a team come from their team's
			// own Players list above.
			IList<Player> teamlessPlayers = _model.Players.Where(p => p.HasTeam == false).ToList();
			SetPlayersToTeam(teamlessPlayers, _teamLessPlayers);
		}

		private void CleanTeam(Transform container)
        {
            // Enumerating a Transform yields its direct children, the list entries.
            foreach (Transform player in container)
            {
                Destroy(player.gameObject);
            }
        }

		private void SetPlayersToTeam(IList<Player> players, Transform playersContainer)
        {
			foreach (Player player in players)
			{
				PlayerListItem listItem = GetListItem();
				listItem.transform.SetParent(playersContainer, false);
				listItem.Player = player; // Set the player model

				Animator animator = listItem.GetComponent<Animator>();

				// Set Player animation
				animator.SetBool("Animation", !_activatedPlayers.Contains(player));

				if (!_activatedPlayers.Contains(player))
                {
					_activatedPlayers.Add(player);
				}
			}
		}

		private PlayerListItem GetListItem()
		{
			return Instantiate<PlayerListItem>(_listItemPrefab);
		}

		private void OnStructureSelectedHandler (object sender, StructureChangedEventArgs e)
        {
			StructureSelector selector = (StructureSelector)sender;

			// The "Random" choice is stored as null in the game; any other choice stores the
			// structure object's name.
			string structureName = (e.Structure.name == "Random") ? null : e.Structure.name;

			// Selectors with any other identifier change nothing.
			switch (selector.Identifier)
			{
				case "team-a":
					_gameModel.TeamAStructureName = structureName;
					break;

				case "team-b":
					_gameModel.TeamBStructureName = structureName;
					break;

				case "central":
					_gameModel.CentralStructureName = structureName;
					break;
			}
		}
        #endregion Internals
    }
}
