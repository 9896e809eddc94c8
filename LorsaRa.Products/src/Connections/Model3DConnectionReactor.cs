/*
 * Keeps two connected products' 3D models aligned at their ports by rotating and moving the second
 * product's model node and its ports until its port matches the first. DoWork applies, in order, a
 * rotation mapping the second port direction onto the first, an optional quarter turn about that
 * direction, and a translation onto the first port position. The quarter turn is chosen from the
 * port up vectors or the region sizes. Each transform is bracketed by setting
 * SkipProductPortChange to the first product, so output-side port events from the transform do not
 * move that product back.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.Connections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using LorsaRa.Products.Connections;
using AD=LorsaRa.Data;

namespace LorsaRa.Products.Connections
{
    /// <summary>
    /// As opposite to the <see cref="SchemaSymbolConnectionReactor"/> works in 3D and tries to ensure 
    ///  that any ports in this connection are consistent.<br />
    ///  This means that any region defined for this connection is considered as a square in 3D (rectangle with
    ///  width and height defined in the <see cref="IRegion"/>.
    /// </summary>
    public class Model3DConnectionReactor : NodeConnectionReactor
    {
        /// <summary>
        /// Relative tolerance; with a half size on the first region the absolute tolerance is
        /// min(halfWidth, halfHeight) × 0.07 × 2, e.g. half size 10×4 gives 4 × 0.14 = 0.56,
        /// otherwise 0.07 is used as is.
        /// </summary>
        public const double RegionSizeTolerance = 0.07;

        #region Transform specializations
        /// <summary>
        /// Writes nothing; the Activator recreates the reactor without reading any data.
        /// </summary>
        public override void Serialize(ISerializationData data)
        {

        }

        protected void Transform(MatrixD3 transformation, ISceneNode<Vector3> node, IEnumerable<IConnectionPort> ports)
        {
            Products.Helper.Transform3DModel(transformation, node, ports);
        }

        protected PortOrientation<Vector3> GetPortOrientation(IConnectionPort port)
        {
            return Products.Helper.Appearance3DModelPortData(port);
        }

        protected ISceneNode<Vector3> GetNode(Product product)
        {
            return Products.Helper.Model3DNode<AD.IAppearance>(product?.Appearances);
        }
        #endregion

        protected override bool NeedsToUpdateNodes(EventArgs e)
        {
            // Nodes move only when the innermost changed property is Position and the full
            // property path ends in the 3D port data Position or Rotation.
            string lastName= e.LastSubArguments().SinglePropertyName();
            if (lastName == "Position")
            {
                lastName = e.PropertyName();
                return lastName.EndsWith("Appearance3DModelPortData.Position") ||
lastName.EndsWith("Appearance3DModelPortData.Rotation");
            }


            return false;
        }

        private static void EnsureCheckRotate90(IConnectionPort firstPort, IConnectionPort secondPort, PortOrientation<Vector3> secondPortData, ref bool rotate90)
        {
            // Skipped when the up vectors already asked for a quarter turn, or when the second
            // port cannot turn about its direction.
            if (!rotate90 && secondPortData.CanRotateAroundDirection)
            {
                IRegion firstRegion = Math.Connections.Helper.Region(firstPort);
                IRegion secondRegion = Math.Connections.Helper.Region(secondPort);
                double tolerance = RegionSizeTolerance;
                if(firstRegion is IGeometryWithHalfSize2 firstGeometryWithSize2)
                {
                    Size2 halfSize = firstGeometryWithSize2.HalfSize;
                    tolerance = System.Math.Min(halfSize.Width, halfSize.Height) * RegionSizeTolerance * 2;
                }
                if (ShouldRotate90(firstRegion, secondRegion, tolerance))
                {
                    rotate90 = true;
                }
            }
        }

        private static bool ShouldRotate90(IRegion firstRegion, IRegion secondRegion, double tolerance)
        {
            // A quarter turn is wanted when the regions fail AreCompatible with the third argument
            // true but pass with it false. This is tried first at a near-exact 1e-12 tolerance,
            // then at the size-based tolerance.
            if(!RegionConnectionReactor.AreCompatible(firstRegion, secondRegion, true, 1e-12) &&
                RegionConnectionReactor.AreCompatible(firstRegion, secondRegion, false, 1e-12))
            {
                return true;
            }
            if (!RegionConnectionReactor.AreCompatible(firstRegion, secondRegion, true, tolerance) &&
                RegionConnectionReactor.AreCompatible(firstRegion, secondRegion, false, tolerance))
            {
                return true;
            }

            return false;
        }

        private static bool ShouldRotate90(Vector3 firstPortUp, Vector3 secondPortUp)
        {
            // A zero up vector gives no up direction, so it never asks for a quarter turn.
            if (firstPortUp.IsZero || secondPortUp.IsZero)
            {
                return false;
            }
            double dotProduct = firstPortUp.DotProduct(secondPortUp);
            // For unit vectors, ups (0,0,1) and (1,0,0) give dot 0 and ask for a turn, while
            // (0,0,1) and (0,0,-1) give -1 and do not.
            if (!dotProduct.Equal(1.0, 1E-12) && !dotProduct.Equal(-1.0, 1E-12))
            {
                return true;
            }

            return false;
        }
        
        protected override bool DoWork(IConnectionPort firstPort, IConnectionPort secondPort)
        {
            // this connection will be used for product and production (connections between appearances)
            //  we will check that new appearances have same position and direction
            Product firstProduct = firstPort.Owner as Product;
            Product secondProduct = secondPort.Owner as Product;
            // Only ports owned by products are aligned; false is passed back to
            // NodeConnectionReactor, which folds it into its result.
            if(firstProduct == null || secondProduct == null)
            {
                return false;
            }

            PortOrientation<Vector3> firstPortData = GetPortOrientation(firstPort);
            PortOrientation<Vector3> secondPortData = GetPortOrientation(secondPort);
            if(firstPortData == null || secondPortData == null)
            {
                return false;
            }
            bool changePosition = !firstPortData.Position.VectorEqual(secondPortData.Position);

            bool changeDirection = !firstPortData.Direction.VectorEqual(secondPortData.Direction);

            bool rotate90 = false;
            // Deciding rotate90 up front lets a port already matching in position and direction
            // still be turned when its up vector or region does not match.
            if (secondPortData.CanRotateAroundDirection)
            {
                rotate90 = ShouldRotate90(firstPortData.Up, secondPortData.Up);
                EnsureCheckRotate90(firstPort, secondPort, secondPortData, ref rotate90);
            }

            // Nothing to move, which counts as success.
            if (!changePosition && !changeDirection && !rotate90)
            {
                return true;
            }

            ISceneNode<Vector3> firstNode = GetNode(firstProduct);
            ISceneNode<Vector3> secondNode = GetNode(secondProduct);
            if(firstNode == null || secondNode == null)
            {
                return false;
            }

            // we need to change second appearance and all positions are calculated for second appearance
            IList<IConnectionPort> secondPortsWithRegion = Products.Helper.Ports(secondProduct);
            if (changeDirection)
            {
                // we need to rotate secondAppearance
                SkipProductPortChange = firstProduct;

                // The rotation is about the origin, so it also shifts the second port; the later
                // translation removes that shift.
                MatrixD3 transformationRotate = MatrixD3.Rotation(secondPortData.Direction, firstPortData.Direction, Vector3.Zero);
                Transform(transformationRotate, secondNode, secondPortsWithRegion);

                SkipProductPortChange = null;
                // After the direction change the quarter-turn decision is recomputed and replaces
                // the earlier rotate90 value.
                if (secondPortData.CanRotateAroundDirection)
                {
                    rotate90 = ShouldRotate90(firstPortData.Up, secondPortData.Up);
                    EnsureCheckRotate90(firstPort, secondPort, secondPortData, ref rotate90);
                }

            }


            if (rotate90)
            {
                SkipProductPortChange = firstProduct;
                // Quarter turn (π/2) about the first port direction through the origin.
                MatrixD3 transformation90 = MatrixD3.Rotation(firstPortData.Direction, System.Math.PI / 2, Vector3.Zero);
                Transform(transformation90, secondNode, secondPortsWithRegion);

                // change region width and height (swap them)
                foreach(IConnectionPort port in secondPortsWithRegion)
                {
                    // A turned rectangle swaps its half width and height, e.g. 3×1 becomes 1×3;
                    // regions that are not Rectangle<Vector2> stay as they are.
                    Rectangle<Vector2> rectangle = Math.Connections.Helper.Region(port) as Rectangle<Vector2>;
                    if(rectangle != null)
                    {
                        Size2 size = rectangle.HalfSize;
                        rectangle.HalfSize = new Size2(size.Height, size.Width);
                    }
                }

                SkipProductPortChange = null;
            }
           
            // Compared again because the rotations about the origin move the second port; e.g.
            // first at (5,0,0) and second now at (2,1,0) gives a shift of (3,-1,0).
            changePosition = !firstPortData.Position.VectorEqual(secondPortData.Position);
            if (changePosition)
            {
                Vector3 difference = firstPortData.Position - secondPortData.Position;
                SkipProductPortChange = firstProduct;

                MatrixD3 transformationTranslate = MatrixD3.Translation(difference);
                Transform(transformationTranslate, secondNode, secondPortsWithRegion);

                SkipProductPortChange = null;
            }
            return true;
        }

        #region Activator
        public new class Activator : IObjectActivator
        {
            /// <summary>
            /// False because the reactor is created with no data and has nothing to fill.
            /// </summary>
            public bool CanFillProperties => false;

            public virtual object CreateObject(IDeserializationData data)
            {
                return new Model3DConnectionReactor();
            }

            public void FillProperties(IDeserializationData data, object item)
            {
            }
        }
        #endregion
    }
}
