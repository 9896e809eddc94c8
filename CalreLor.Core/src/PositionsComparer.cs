/*
 * Sorts 2D scene nodes in reading order: each box's corner is snapped to a step-sized grid, then
 * rows compare top-down and columns left to right.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using System;

namespace CalreLor.Core
{
    public class PositionsComparer
    {
        public static int CompareTopLeftCorners(ISceneNode<Vector2> a, ISceneNode<Vector2> b, double step)
        {
            var bbox1 = a?.GlobalBoundingBox;
            var bbox2 = b?.GlobalBoundingBox;
            // Nodes or boxes that are null sort after all others.
            if (bbox1 == null && bbox2 == null)
            {
                return 0;
            }
            if (bbox1 == null)
            {
                return 1;
            }
            if (bbox2 == null)
            {
                return -1;
            }

            Vector2 a1 = new Vector2(bbox1.MinCorner.X1, bbox1.MaxCorner.X2);
            Vector2 b1 = new Vector2(bbox2.MinCorner.X1, bbox2.MaxCorner.X2);

            return PositionsComparer.Compare(a1, b1, step);
        }

        public static int Compare(Vector2 a, Vector2 b, double minStep)
        {
            // Rows compare in descending X2. Convert.ToInt32 rounds to nearest, so with step 10,
            // X2 values 14 and 12 both become 1 and tie.
            int cmp = Convert.ToInt32(b.X2 / minStep).CompareTo(Convert.ToInt32(a.X2 / minStep));
            if (cmp != 0)
            {
                return cmp;
            }
            // Ties fall back to ascending X1 on the same grid.
            return Convert.ToInt32(a.X1 / minStep).CompareTo(Convert.ToInt32(b.X1 / minStep));
        }
    }
}
