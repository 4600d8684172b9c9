/*
 * Shows one player's nickname. When the player has a team, it tints the banner with the team's
 * color and turns the nickname white. Setting a null player stores it but leaves the labels
 * unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using SOLLETRO;
using TheNeighbourhood.GameModel;
using SVGImporter;

namespace TheNeighbourhood.GameView
{

	public class PlayerListItem : GameBehaviour
	{

		Player _player;

		[SerializeField]
		Text _nickname;

		[SerializeField]
		SVGRenderer _banner;


		public PlayerListItem()
		{
		}


		public Player Player
		{
			set {
				_player = value;
				
				if (_player != null)
				{
					Nickname = _player.Nickname;
					
					if (_player.HasTeam)
					{
						BannerColor = _player.Color;
					}
				}
			}
		}

		string Nickname
		{
			set {
				_nickname.text = value;
			}
		}


		/// <summary>
		/// Ignores its argument and reads _player.Team.Color, so _player must already be set.
		/// </summary>
		GameModel.Color BannerColor
		{
			set {
				_banner.color = ColorUtils.ModelToUnityColor(_player.Team.Color);
				_nickname.color = UnityEngine.Color.white;
			}
		}
	}
}
