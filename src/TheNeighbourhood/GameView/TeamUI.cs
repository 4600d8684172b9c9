/*
 * Displays one team: its name, its players in list order joined by " > " with the player whose
 * turn it is colored, one pellet icon for each structure character, and tinted TeamColorSetter
 * children. Assigning Team moves the team handler and the per-player handlers from any previous
 * team to the new one, then redraws. CharactersPelletPrefabs must be set before Team, because
 * UpdateCharacters reads it. Redraws happen when the Players list changes or a player's IsTurn
 * changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TheNeighbourhood.GameModel;
using SOLLETRO;
using SOLLETRO.Model;

namespace TheNeighbourhood.GameView
{
	public class TeamUI : GameBehaviour
	{

		Team _team;

		[SerializeField]
		Text _teamName;

		[SerializeField]
		Text _playersContainer;

		public TeamUI()
		{
		}

		public IDictionary<string, Transform> CharactersPelletPrefabs { get; set; }

		public Team Team {
			set {
				if (_team != null)
				{
					UnsubscribeFromPlayers();
					_team.PropertyChanged -= OnTeamPropertyChanged;
				}
				
				_team = value;
				_team.PropertyChanged += OnTeamPropertyChanged;

				UpdateName();
				UpdatePlayers();
				UpdateCharacters();
				UpdateColors();

				SubscribeToPlayers();
			}
		}

		void OnDestroy()
		{
			if (_team != null)
			{
				_team.PropertyChanged -= OnTeamPropertyChanged;
				UnsubscribeFromPlayers();
			}
		}

		/// <summary>
		/// InGame calls this on both panels. Removing a handler that was never added is a no-op for
		/// C# events, so the panel that doesn't own the player is unaffected.
		/// </summary>
		public void HandlePlayerLeft(Player player)
		{
			player.PropertyChanged -= OnPlayerPropertyChanged;
		}

		void SubscribeToPlayers()
		{
			foreach(Player player in _team.Players) {
				player.PropertyChanged += OnPlayerPropertyChanged;
			}
		}

		void UnsubscribeFromPlayers()
		{
			foreach(Player player in _team.Players) {
				player.PropertyChanged -= OnPlayerPropertyChanged;
			}
		}

		void UpdateName()
		{
			_teamName.text = _team.Name;
		}

		void UpdatePlayers()
		{
			// An empty team shows a red warning instead of names.
			if (_team.Players.Count == 0)
			{
				_playersContainer.text = "NOT ENOUGH PLAYERS!";
				_playersContainer.color = UnityEngine.Color.red;
				
				return;
			}

			_playersContainer.color = UnityEngine.Color.black;
			StringBuilder sb = new StringBuilder();
			// Appends every player except the last with a separator, then the last one without, so
			// three players read "A > B > C".
			for (int i = 0; i < _team.Players.Count - 1 ; i++)
			{
				Player player = _team.Players[i];
				sb.Append(GetFormattedNickname(player) + " > ");
			}
			sb.Append(GetFormattedNickname(_team.Players[_team.Players.Count - 1]));

			_playersContainer.text = sb.ToString();
		}

		void UpdateColors()
		{
			// Passing true includes inactive children, so hidden parts are tinted as well.
			TeamColorSetter[] setters = GetComponentsInChildren<TeamColorSetter>(true);

			foreach (TeamColorSetter setter in setters)
			{
				setter.Color = _team.Color;
			}
		}

		void UpdateCharacters()
		{		
			// Collects pellets from active children only. The index advances only for characters
			// that have a prefab, so the pellets fill in order without gaps, which requires at
			// least as many pellets as matched characters.
			CharacterPellet[] pellets = GetComponentsInChildren<CharacterPellet>();
			int index = 0;
			foreach (Character character in _team.Structure.Characters)
			{
				if (CharactersPelletPrefabs.ContainsKey(character.Name)) {
					Transform prefab = Instantiate<Transform>(CharactersPelletPrefabs[character.Name]);
					prefab.SetParent(pellets[index].transform, false);
					prefab.SetAsFirstSibling();
					pellets[index].PelletIcon = prefab;
					pellets[index].Character = character;
					index++;
				} else {
					Debug.LogWarning(string.Format("Missing key {0}", character.Name));
				}
			}
		}

		string GetFormattedNickname(Player player)
		{
			return
				player.IsTurn ?
					string.Format("<color={0}>{1}</color>", ColorUtils.HexString(_team.Color), player.Nickname) :
						player.Nickname;
		}
		
		void OnTeamPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == AbstractModel.GetPropertyName<IList<Player>>(() => _team.Players))
			{
				// Both loops walk the current Players list, so removing and then adding leaves
				// exactly one handler on each listed player.
				UnsubscribeFromPlayers();
				SubscribeToPlayers();
				UpdatePlayers();
			}
		}

		void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The sender is the player whose property changed; the lambda uses it only to name
			// IsTurn.
			Player p = (Player)sender;

			if (e.PropertyName == AbstractModel.GetPropertyName<bool>(() => p.IsTurn))
			{
				// Nickname displayed in team players labels might need update
				UpdatePlayers();
			}
		}
	}
}
