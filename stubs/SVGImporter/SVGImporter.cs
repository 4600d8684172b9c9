// Stand-in for the SVG Importer plug-in (SVGImporter): the components and asset the game touches, holding their values only (nothing is drawn).
using UnityEngine;

namespace SVGImporter
{
    // A vector graphic asset (loaded by name through Resources.Load<SVGAsset>).
    public class SVGAsset : ScriptableObject
    {
    }

    // Draws an SVGAsset in the scene, tinted by color.
    public class SVGRenderer : Behaviour
    {
        public Color color = Color.white;
        public SVGAsset vectorGraphics;
    }

    // Draws an SVGAsset in the UI, tinted by color.
    public class SVGImage : Behaviour
    {
        public Color color = Color.white;
        public SVGAsset vectorGraphics;
    }

    // A 2D collider shaped from the SVG (the game only removes it).
    public class SVGCollider2D : Behaviour
    {
    }
}
