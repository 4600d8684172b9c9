/*
 * Unity view for one character's pellet. Assigning Character subscribes to its property changes,
 * hides the death line and sets the turn highlight. Later IsTurn changes redo the highlight, and a
 * change to the Dead state shows the death line, hides PelletIcon and greys the image. The
 * subscription is removed in OnDestroy.
 */
using Color = UnityEngine.Color;
using SOLLETRO;
using SOLLETRO.Model;
using JetBrains.Annotations;
using SVGImporter;
using TheNeighbourhood.GameModel;
using UnityEngine;
using UnityEngine.UI;

namespace TheNeighbourhood.GameView
{
	public class CharacterPellet : GameBehaviour
	{
		[SerializeField]
		private GameObject _deathLine;
		[SerializeField]
		private SVGImage _overlay;

		private Character _character;

		public Character Character
		{
			get { return _character; }
			// The value and the serialized _deathLine must be non-null, since both are
			// dereferenced right away.
			set
			{
				_character = value;
				_deathLine.SetActive(false);
				_character.PropertyChanged += OnCharacterPropertyChanged;
				SetHighlight();
			}
		}

		public Transform PelletIcon { get; set; }

		private void OnDestroy()
		{
			if (_character != null)
			{
				_character.PropertyChanged -= OnCharacterPropertyChanged;
			}
		}

		private void SetHighlight()
		{
			// Uses the highlight colour while it is this character's turn and white otherwise.
			_overlay.color = _character.IsTurn ? new Color(1 , 0.8f, 0.003921569f ) : Color.white;
		}

		#region ModelEventHandlers
		private void OnCharacterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == GetPropertyName(() => _character.State))
			{
				if (_character.State == CharacterState.Dead)
				{
					_deathLine.SetActive(true);
					// PelletIcon must be assigned before the character dies, or this line throws.
					PelletIcon.gameObject.SetActive(false);
					GetComponent<SVGImage>().color = new Color(0.21960784f, 0.21960784f, 0.21960784f);

					// Detaching and reattaching to the same parent makes the death line the last
					// child, so it is drawn above its sibling elements.
					_deathLine.transform.SetParent(null, false);
					_deathLine.transform.SetParent(transform, false);
				}
			}

			if (e.PropertyName == GetPropertyName(() => _character.IsTurn))
			{
				SetHighlight();
			}
		}
		#endregion ModelEventHandlers
	}
}
