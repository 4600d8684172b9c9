/*
 * Lets the user cycle through the serialized structure definitions with Next and Previous,
 * wrapping at both ends. Each selection updates the name labels, the preview sprite and the hero
 * overlay, then raises StructureChanged. Highlighting is a single color applied to the arrows and
 * the preview background: IsSelected picks _selectedColor or _baseColor, and BaseColor replaces
 * the unselected color and applies it at once.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SOLLETRO;

namespace TheNeighbourhood.GameView
{

	public class StructureSelector : GameBehaviour
	{

		[SerializeField]
		string _identifier;

		[SerializeField]
		Color _selectedColor;

		[SerializeField]
		Text[] _arrows;

		[SerializeField]
		Text[] _structureName;

		[SerializeField]
		Image _previewBackground;

		[SerializeField]
		Image _preview;

		[SerializeField]
		StructureDef[] _structures;
		
		[SerializeField]
		GameObject _heroOverlay;

		public event EventHandler<StructureChangedEventArgs> StructureChanged;

		Color _color;
		
		/// <summary>
		/// Dark grey at 40/255 on each channel, used until BaseColor replaces it.
		/// </summary>
		Color _baseColor = new Color(40f / 255f, 40f / 255f, 40f / 255f);

		StructureDef _selectedStructure;

		public string Identifier {
			get {
				return _identifier;
			}
		}

		public bool IsSelected {
			set {
				Color = value ?
					_selectedColor :
						_baseColor;
			}
		}

		public Color Color {
			set {
				_color = value;
				foreach (Text arrow in _arrows)
				{
					arrow.color = _color;
				}
				_previewBackground.color = _color;
			}
		}
		
		public Color BaseColor {
			set {
				_baseColor = value;
				Color = _baseColor;
			}
		}

		StructureDef SelectedStructure {
			get {
				return _selectedStructure;
			}
			set {
				_selectedStructure = value;
				foreach (Text text in _structureName)
				{
					text.text = _selectedStructure.name;
				}
				_preview.overrideSprite = _selectedStructure.sprite;
				// The overlay appears only when TNBH.IsPremium reports the structure as premium
				// and AirConsoleCtrl.IsPremium is false.
				_heroOverlay.SetActive(TNBH.IsPremium(_selectedStructure.name) &&
					!GameLogic.AirConsoleCtrl.IsPremium);

				OnStructureChanged(new StructureChangedEventArgs(_selectedStructure));
			}
		}

		public override void VAwake()
		{
			base.VAwake();

			Color = _baseColor;
			// Requires at least one structure. The resulting StructureChanged event reaches only
			// handlers subscribed before VAwake runs.
			SelectedStructure = _structures[0];
		}

		public void Next()
		{
			// With three structures, Next from index 2 reaches 3, which equals Length, so it wraps
			// to 0. If the current structure is not found, IndexOf returns -1 and Next moves to
			// index 0.
			int index = Array.IndexOf(_structures, _selectedStructure);
			if (++index == _structures.Length)
			{
				index = 0;
			}
			SelectedStructure = _structures[index];
		}

		public void Previous()
		{
			int index = Array.IndexOf(_structures, _selectedStructure);
			// Previous from index 0 reaches -1 and wraps to the last index, 2 for three
			// structures.
			if (--index == -1)
			{
				index = _structures.Length - 1;
			}
			SelectedStructure = _structures[index];
		}

		void OnStructureChanged(StructureChangedEventArgs args)
		{
			if (StructureChanged != null)
			{
				StructureChanged(this, args);
			}
		}
	}

	public class StructureChangedEventArgs : EventArgs
	{
		readonly StructureDef _structure;

		public StructureChangedEventArgs(StructureDef structure)
		{
			_structure = structure;
		}

		public StructureDef Structure {
			get {
				return _structure;
			}
		}
	}
}
