/*
 * Drives the in-game HUD from the game model. When GameViewStateHandler.ModelChanged supplies a
 * model, handlers are chained down from the neighbourhood model to its current game, then to the
 * game's current round, then to the round's two teams. Each PropertyChanged event is matched by
 * property name and routed to a Set or Handle method, which rewrites labels, colors and animator
 * parameters. SetNewRound reads from _gameModel, so SetNewGame has to run first. OnDestroy
 * detaches every handler that may still be attached.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SOLLETRO;
using SOLLETRO.Model;
using TheNeighbourhood.GameModel;
using TheNeighbourhood.GameLogic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SVGImporter;

namespace TheNeighbourhood.GameView
{
	public class InGame : GameBehaviour
	{

		[SerializeField]
		GameViewHandler _gameViewHandler;

		[SerializeField]
		RectTransform _cooldownBar;

		[SerializeField]
		AudioSource _cooldownAlarm;

		[SerializeField]
		Text _cooldown;

		[SerializeField]
		Text[] _scores;

		[SerializeField]
		Text[] _modes;

		[SerializeField]
		Text[] _teamA;

		[SerializeField]
		Text[] _teamB;

		[SerializeField]
		Text _victoriousTeam;

		[SerializeField]
		GameObject _playHUD;

		[SerializeField]
		GameObject _overlay;

		[SerializeField]
		GameObject _endHUD;

		[SerializeField]
		SVGImage _endBackground;

		[SerializeField]
		TeamUI _teamUIA;

		[SerializeField]
		TeamUI _teamUIB;

		[SerializeField]
		public StringPrefabPair[] _charactersPelletPrefabs;

		[SerializeField]
		Text _tutorialTitle;

		[SerializeField]
		Text _tutorialMessage;

		[SerializeField]
		Text _tutorialIndication;

		[SerializeField]
		Text _currentPlayer;

		[SerializeField]
		SVGImage[] _currentPlayerBackgrounds;

		[SerializeField]
		ParticleSystem _winParticles;

		[SerializeField]
		Animator _animator;

		GameModel.TheNeighbourhood _theNeighbourhoodModel;

		Game _gameModel;

		Round _roundModel;

		Team _teamAModel;

		Team _teamBModel;

		/// <summary>
		/// Scale of the cooldown bar captured in VAwake; SetCooldown always scales from this value,
		/// so repeated updates don't compound.
		/// </summary>
		Vector3 _initialBarScale;

		public InGame()
		{
		}

		/// <summary>
		/// Team A's score and then team B's score, each wrapped in a rich-text color tag; {0} and
		/// {2} take hex strings from ColorUtils.HexString.
		/// </summary>
		const string SCORES_FORMAT = "<color={0}>{1}</color> - <color={2}>{3}</color>";

		const string MODE_FORMAT = "- {0} -";

		const string VICTORY_FORMAT_ROUND = "{0} team wins this round!";

		const string VICTORY_FORMAT_GAME = "{0} team is the winner!";

		string _textMode;

		/// <summary>
		/// Last remaining-seconds value that fired the alarm, so each of the final seconds triggers
		/// it once even though SetCooldown runs on every Cooldown change.
		/// </summary>
		int _lastCooldownInSeconds;

		public override void VAwake()
		{
			base.VAwake();
			
			// Subscribed in VAwake so any model published later reaches this view; OnDestroy
			// removes this handler.
			GameViewStateHandler.ModelChanged += OnModelChanged;
			// Must be read before the first SetCooldown call, which scales the bar relative to it.
			_initialBarScale = _cooldownBar.localScale;
			_textMode = string.Empty;
		}

		public void Next()
		{
			_gameViewHandler.Next();
		}

		public void Exit()
		{
			_gameViewHandler.Exit();
		}

		void OnDestroy()
		{
			GameViewStateHandler.ModelChanged -= OnModelChanged;
			
			if (_theNeighbourhoodModel != null)
			{
				_theNeighbourhoodModel.PropertyChanged -= OnTheNeighbourhoodPropertyChanged;
				_theNeighbourhoodModel.PlayerLeft -= OnPlayerLeft;
			}
			
			if (_gameModel != null)
			{
				_gameModel.PropertyChanged -= OnGamePropertyChanged;
			}
			
			if (_teamAModel != null)
			{
				_teamAModel.PropertyChanged -= OnTeamPropertyChanged;
			}
			
			if (_teamBModel != null)
			{
				_teamBModel.PropertyChanged -= OnTeamPropertyChanged;
			}
			
			if (_roundModel != null)
			{
				_roundModel.PropertyChanged -= OnRoundPropertyChanged;
				_roundModel.RoundEnded -= OnRoundEnded;
			}
		}

		/// <summary>
		/// Hooks the current game and builds a key-to-prefab lookup from the serialized pairs,
		/// which both team panels share. Dictionary.Add throws if two pairs have the same key.
		/// </summary>
		void SetNewGame(Game model)
		{
			_gameModel = _theNeighbourhoodModel.CurrentGame;
			_gameModel.PropertyChanged += OnGamePropertyChanged;

			IDictionary<string, Transform> charactersPelletPrefabs = new Dictionary<string, Transform>();
			foreach (StringPrefabPair kv in _charactersPelletPrefabs)
			{
				charactersPelletPrefabs.Add(kv.key, kv.prefab);
			}

			_teamUIA.CharactersPelletPrefabs = charactersPelletPrefabs;
			_teamUIB.CharactersPelletPrefabs = charactersPelletPrefabs;
		}

		/// <summary>
		/// Unhooks the previous round before hooking the current one, so only one round updates the
		/// HUD and its end banner.
		/// </summary>
		void SetNewRound(Round round)
		{
			if (_roundModel != null)
			{
				_roundModel.PropertyChanged -= OnRoundPropertyChanged;
				_roundModel.RoundEnded -= OnRoundEnded;
			}
			_roundModel = _gameModel.CurrentRound;
			_roundModel.PropertyChanged += OnRoundPropertyChanged;
			_roundModel.RoundEnded += OnRoundEnded;
						
			SetRoundNumber();
		}

		void SetCooldown()
		{
			// Cooldown is time elapsed in the turn: at 40% of TNBH.MaxTurnTime the bar's x scale
			// is 1 - 0.4 = 0.6 of its initial width, and the label shows the remaining time
			// rounded to whole seconds.
			_cooldownBar.transform.localScale = Vector3.Scale(_initialBarScale, new Vector3(1 - _roundModel.Cooldown / TNBH.MaxTurnTime, 1, 1));
			int currentCooldownInSeconds = Mathf.RoundToInt(TNBH.MaxTurnTime - _roundModel.Cooldown);

			// Fires for remaining values from 1 to 5 and only when the value differs from the last
			// alarm. Stop before Play restarts the clip from its beginning.
			if (currentCooldownInSeconds != 0 && currentCooldownInSeconds <= 5 && currentCooldownInSeconds != _lastCooldownInSeconds)
			{
				_animator.SetTrigger("Alarm bounce");
				_lastCooldownInSeconds = currentCooldownInSeconds;
				_cooldownAlarm.Stop();
				_cooldownAlarm.Play();
			}

			// The "##" custom format prints nothing for zero, so the label goes blank instead of
			// showing 0.
			_cooldown.text = currentCooldownInSeconds.ToString("##");
		}

		void SetTeamScores()
		{
			Color32 colorA = (Color32)ColorUtils.ModelToUnityColor(_teamAModel.Color);
			Color32 colorB = (Color32)ColorUtils.ModelToUnityColor(_teamBModel.Color);

			foreach (Text textField in _scores)
			{
				textField.text = string.Format(SCORES_FORMAT, ColorUtils.HexString(colorA, false), _teamAModel.GameScore, ColorUtils.HexString(colorB, false), _teamBModel.GameScore);
			}
		}

		/// <summary>
		/// Writes the game-mode label to every mode field. Any mode other than Bo5 or Infinite
		/// shows "Best of 3".
		/// </summary>
		void SetRoundNumber()
		{
			foreach (Text textField in _modes)
			{
				string score = "Best of 3";
				switch (_gameModel.GameMode)
				{
				case GameMode.Bo5:
					score = "Best of 5";
					break;
				case GameMode.Infinite:
					score = "Infinite";
					break;
				}
				_textMode = string.Format(MODE_FORMAT, score);
				textField.text = _textMode;
			}
		}

		/// <summary>
		/// Matches the team by reference against the two current teams; any other team is ignored.
		/// </summary>
		void SetTeamName(Team team)
		{
			if (team == _teamAModel)
			{
				foreach (Text textField in _teamA)
				{
					textField.text = team.Name;
				}
			}
			else if (team == _teamBModel)
			{
				foreach (Text textField in _teamB)
				{
					textField.text = team.Name;
				}
			}
		}

		/// <summary>
		/// Gives the panels their new teams, then moves the score and name handlers from the old
		/// teams to the new ones, so OnTeamPropertyChanged only hears the current pair. Afterwards
		/// it redraws the scores and both names.
		/// </summary>
		void SetTeams(Team teamA, Team teamB)
		{
			_teamUIA.Team = teamA;
			_teamUIB.Team = teamB;

			if (_teamAModel != null)
			{
				_teamAModel.PropertyChanged -= OnTeamPropertyChanged;
			}
			if (_teamBModel != null)
			{
				_teamBModel.PropertyChanged -= OnTeamPropertyChanged;
			}

			_teamAModel = teamA;
			_teamBModel = teamB;

			_teamAModel.PropertyChanged += OnTeamPropertyChanged;
			_teamBModel.PropertyChanged += OnTeamPropertyChanged;

			SetTeamScores();
			SetTeamName(_teamAModel);
			SetTeamName(_teamBModel);
		}

		/// <summary>
		/// Only the Started state is handled; other states leave the HUD unchanged.
		/// </summary>
		void HandleRoundStateChanged()
		{
			switch (_roundModel.State)
			{
			case RoundState.Started:
				_animator.SetBool("Has cooldown", _roundModel.HasTimeout);
				// Teams[0] becomes side A and Teams[1] becomes side B.
				SetTeams(_roundModel.Teams[0], _roundModel.Teams[1]);

				// Tutorial?
				DisplayTutorialIfAny();
				break;
			}
		}

		void DisplayTutorialIfAny()
		{
			// Takes the first progression entry whose level equals the round's level; if none
			// matches, no tutorial is shown. The title adds one, so level 0 reads "Tutorial round
			// 1".
			TNBH.ProgressionCombination combination = TNBH.Progression.FirstOrDefault(c => c.progressionLevel == _roundModel.ProgressionLevel);
			
			if (combination != null)
			{
				_tutorialTitle.text = string.Format("Tutorial round {0}", combination.progressionLevel + 1);
				_tutorialMessage.text = combination.message;
				_tutorialIndication.text = combination.indication;
				_animator.SetTrigger("Display tutorial");
			}
		}

		/// <summary>
		/// The bar and countdown take the color of the round's current team. The player banner is
		/// updated and animated only when CurrentPlayer is not null.
		/// </summary>
		void HandleCurrentPlayerChanged()
		{
			_cooldownBar.GetComponent<SVGImage>().color = ColorUtils.ModelToUnityColor(_roundModel.CurrentTeam.Color);
			_cooldown.color = ColorUtils.ModelToUnityColor(_roundModel.CurrentTeam.Color);
			_animator.SetBool("Has cooldown", _roundModel.HasTimeout);

			Player currentPlayer = _roundModel.CurrentPlayer;
			if (currentPlayer != null)
			{
				_animator.SetTrigger("Display playing player");

				foreach (SVGImage image in _currentPlayerBackgrounds)
				{
					image.color = ColorUtils.ModelToUnityColor(currentPlayer.Team.Color);
				}

				_currentPlayer.text = string.Format("{0}'s turn", currentPlayer.Nickname);
			}
		}

		/// <summary>
		/// Replaces the stored model and hooks it. If a game and round already exist, it sets them
		/// up right away instead of waiting for their change events.
		/// </summary>
		void OnModelChanged(object sender, ModelChangedEventArgs e)
		{
			_theNeighbourhoodModel = e.Model;

			_theNeighbourhoodModel.PlayerLeft += OnPlayerLeft;
			_theNeighbourhoodModel.PropertyChanged += OnTheNeighbourhoodPropertyChanged;

			if (_theNeighbourhoodModel.CurrentGame != null)
			{
				SetNewGame(_theNeighbourhoodModel.CurrentGame);
				
				if (_gameModel.CurrentRound != null)
				{
					SetNewRound(_gameModel.CurrentRound);
				}
			}
		}

		void OnPlayerLeft(object sender, PlayerLeftEventArgs e)
		{
			_teamUIA.HandlePlayerLeft(e.Player);
			_teamUIB.HandlePlayerLeft(e.Player);
		}

		/// <summary>
		/// Acts only when the changed property's name matches CurrentGame as given by
		/// AbstractModel.GetPropertyName.
		/// </summary>
		void OnTheNeighbourhoodPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == AbstractModel.GetPropertyName<Game>(() => _theNeighbourhoodModel.CurrentGame))
			{
				SetNewGame(_theNeighbourhoodModel.CurrentGame);				
			}
		}

		void OnGamePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == AbstractModel.GetPropertyName<Round>(() => _gameModel.CurrentRound))
			{
			    SetNewRound(_gameModel.CurrentRound);	
			}
		}

		/// <summary>
		/// Each name is checked on its own, so a single event runs only the handler whose property
		/// name matches.
		/// </summary>
		void OnRoundPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == AbstractModel.GetPropertyName<float>(() => _roundModel.Cooldown))
			{
				SetCooldown();
			}
			if (e.PropertyName == AbstractModel.GetPropertyName<int>(() => _roundModel.Number))
			{
				SetRoundNumber();
			}
			if (e.PropertyName == AbstractModel.GetPropertyName<RoundState>(() => _roundModel.State))
			{
				HandleRoundStateChanged();
			}
			if (e.PropertyName == AbstractModel.GetPropertyName<Player>(() => _roundModel.CurrentPlayer))
			{
				// Current player changed
				HandleCurrentPlayerChanged();
			}		
		}

		void OnTeamPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The lambdas name _teamAModel only to obtain the property name; events from either
			// team match, and SetTeamName uses the sender to choose which labels to update.
			if (e.PropertyName == AbstractModel.GetPropertyName<int>(() => _teamAModel.GameScore))
			{
				SetTeamScores();
			}
			if (e.PropertyName == AbstractModel.GetPropertyName<string>(() => _teamAModel.Name))
			{
				SetTeamName((Team)sender);
			}
		}

		/// <summary>
		/// The message is picked by GameEnded, and the end background and particles take the
		/// winning team's color.
		/// </summary>
		void OnRoundEnded(object sender, RoundEndedEventArgs e)
		{
			_victoriousTeam.text = string.Format(e.GameEnded ? VICTORY_FORMAT_GAME : VICTORY_FORMAT_ROUND, e.VictoriousTeam.Name);
			_endBackground.color = ColorUtils.ModelToUnityColor(e.VictoriousTeam.Color);

			// Clear removes particles left from an earlier round before the system is shown and
			// played again.
			_winParticles.Clear();
			_winParticles.gameObject.SetActive(true);

			// Multiplying a Color scales alpha as well, so alpha is reset to 1 after the color is
			// darkened to 85%.
			UnityEngine.Color particleColor = ColorUtils.ModelToUnityColor(e.VictoriousTeam.Color) * 0.85f;
			particleColor.a = 1f;
			_winParticles.startColor = particleColor;

			_animator.SetTrigger("Display winning team");
			_winParticles.Play();
		}
	}
}
