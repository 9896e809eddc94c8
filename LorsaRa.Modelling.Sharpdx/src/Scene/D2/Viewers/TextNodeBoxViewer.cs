/*
 * Builds the 2D background rectangle for a text node's box. The text is measured, padding is added
 * on every side, and the rectangle is shifted by an offset chosen from the box's anchor. This
 * supplies the geometry that the generic TextNodeBoxViewer pairs with the box background material.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Views;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Views;
using Matrix = SharpDX.Matrix;
using MatrixD2 = LorsaRa.Math.LinearAlgebra.MatrixD2;
using Rectangle = LorsaRa.Math.LinearAlgebra.Geometry.D2.Rectangle;

namespace LorsaRa.Modelling.Sharpdx.Scene.D2.Viewers
{
    public class TextNodeBoxViewer : TextNodeBoxViewer<Vector2>
    {
        protected override IGeometry<Vector2> CreateGeometry(TextNode<Vector2> node)
        {
            // Measures the text and adds the padding once on each side. For example, text
            // measuring 100 by 20 with padding 5 gives a 110 by 30 rectangle. The rectangle is
            // then translated by the anchor offset.
            double padding = node.Material.Box.Padding;
            Size2 size = TextNode<Vector2>.TextMeasurement.Measure(node, 0.0);
            size.Width += 2.0 * padding;
            size.Height += 2.0 * padding;
            Rectangle rectangle = new Rectangle(size.Width, size.Height);
            rectangle.Transform(CrateTransformation(node.Material.Box, size));
            return (IGeometry<Vector2>)rectangle;
        }

        /// <summary>
        /// Builds a pure translation by half the padded size along the axes named by the anchor.
        /// For example, with a 110 by 30 box, TopLeft gives (55, 15) and BottomRight gives (-55,
        /// -15). Any anchor not listed, such as a centre value, leaves the rectangle where it was
        /// created.
        /// </summary>
        private ITransformation<Vector2, double> CrateTransformation(ContentBox<Vector2> box, Size2 size)
        {
            Size2 halfSize = size / 2.0;
            Vector2 offset;
            switch (box.Anchor)
            {
                case RelativePositions.Top:
                    offset = new Vector2(0.0, halfSize.Height);
                    break;
                case RelativePositions.TopLeft:
                    offset = new Vector2(halfSize.Width, halfSize.Height);
                    break;
                case RelativePositions.TopRight:
                    offset = new Vector2(-halfSize.Width, halfSize.Height);
                    break;
                case RelativePositions.Left:
                    offset = new Vector2(halfSize.Width, 0.0);
                    break;
                case RelativePositions.Right:
                    offset = new Vector2(-halfSize.Width, 0.0);
                    break;
                case RelativePositions.Bottom:
                    offset = new Vector2(0.0, -halfSize.Height);
                    break;
                case RelativePositions.BottomLeft:
                    offset = new Vector2(halfSize.Width, -halfSize.Height);
                    break;
                case RelativePositions.BottomRight:
                    offset = new Vector2(-halfSize.Width, -halfSize.Height);
                    break;
                default:
                    offset = Vector2.Zero;
                    break;
            }
            return (ITransformation<Vector2, double>)MatrixD2.Translation(offset);
        }
    }
}
