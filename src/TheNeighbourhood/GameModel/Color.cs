/*
 * A plain four-float colour for the model that needs no Unity type. Its channels are not clamped
 * here; ColorUtils.HexString clamps them to 0–1. A default value has all four channels at 0.
 */
namespace TheNeighbourhood.GameModel
{
	/// <summary>
	/// The model's colour
	/// </summary>
	public struct Color
	{
		public static readonly Color White = new Color(1f, 1f, 1f, 1f);

		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}
}
