/*
 * Provides a double-precision point struct and the root node of a polygon tree. PolyTree keeps two
 * lists: m_AllPolys holds every node it owns at any depth, while the inherited m_Childs holds only
 * the top-level nodes. Total counts the first list, and GetFirst returns the first top-level node
 * or null. Clear empties both lists.
 */
using System.Collections.Generic;

namespace SVGImporter.ClipperLib
{
    using Path = List<IntPoint>;
    using Paths = List<List<IntPoint>>;

    public struct DoublePoint
    {
        public double X;
        public double Y;

        public DoublePoint(double x = 0, double y = 0)
        {
            this.X = x; this.Y = y;
        }
        public DoublePoint(DoublePoint dp)
        {
            this.X = dp.X; this.Y = dp.Y;
        }
        public DoublePoint(IntPoint ip)
        {
            this.X = ip.X; this.Y = ip.Y;
        }
    };

    //------------------------------------------------------------------------------
    // PolyTree & PolyNode classes
    //------------------------------------------------------------------------------

    public class PolyTree : PolyNode
    {
        /// <summary>
        /// Flat list of all nodes owned by the tree, at any depth; Total returns its count.
        /// </summary>
        internal List<PolyNode> m_AllPolys = new List<PolyNode>();

        /// <summary>
        /// The finalizer also runs Clear, so both node lists are emptied when the tree is
        /// collected.
        /// </summary>
        ~PolyTree() { Clear(); }

        public void Clear()
        {
            for (int i = 0; i < m_AllPolys.Count; i++)
                m_AllPolys[i] = null;
            m_AllPolys.Clear();
            m_Childs.Clear();
        }

        /// <summary>
        /// Returns only the first top-level child, or null when the tree has no children.
        /// </summary>
        public PolyNode GetFirst()
        {
            if (m_Childs.Count > 0)
                return m_Childs[0];
            else
                return null;
        }

        public int Total
        {
            get { return m_AllPolys.Count; }
        }
    }
}
