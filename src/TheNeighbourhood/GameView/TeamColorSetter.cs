/*
 * Applies a model team color to any SVGImage and any Text on the same GameObject. Either, both or
 * neither may be present, and missing ones are skipped; TeamUI sets this on all of its children.
 */
using UnityEngine;
using UnityEngine.UI;
using SOLLETRO;
using SVGImporter;

namespace TheNeighbourhood.GameView
{

	public class TeamColorSetter : GameBehaviour
	{

		public TeamColorSetter()
		{
		}

		public TheNeighbourhood.GameModel.Color Color {
			set {
				// Image or Text
				SVGImage image = GetComponent<SVGImage>();
				if (image != null)
				{
					image.color = ColorUtils.ModelToUnityColor(value);
				}

				Text text = GetComponent<Text>();
				if (text != null)
				{
					text.color = ColorUtils.ModelToUnityColor(value);
				}
			}
		}
	}
}
