// Stand-in for the SVG Importer plug-in's Clipper library (SVGImporter.ClipperLib): the two types that src/SVGImporter/ClipperLib/ClipperLib.cs builds on.
using System.Collections.Generic;

namespace SVGImporter.ClipperLib
{
    // An integer point of a polygon path.
    public struct IntPoint
    {
        public long X;
        public long Y;

        public IntPoint(long x, long y)
        {
            X = x;
            Y = y;
        }
    }

    // A node of a polygon tree; its children are m_Childs.
    public class PolyNode
    {
        protected List<PolyNode> m_Childs = new List<PolyNode>();
    }
}
