using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.Connections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using LorsaRa.Products.Connections;

namespace LorsaRa.Products.Connections
{
    /// <summary>
    /// Represents connection reactor for schema symbol that is connected through their ports. 
    /// This reactor will ensure that if one schema symbol is moved or changed, 
    /// all other symbols connected to it will be changed as well (moved or rotated 
    /// in a way that their ports will stay aligned).<br />
    /// Only two symbols can be connected in one connection - symbols are consider to be the same if
    /// they have the same visual node.
    /// </summary>
    public class SchemaSymbolConnectionReactor : NodeConnectionReactor
    {
        #region Transform specializations
        public override void Serialize(ISerializationData data)
        {
            
        }

        protected void Transform(MatrixD2 transformation, ISceneNode<Vector2> node, IEnumerable<IConnectionPort> ports)
        {
            Products.Helper.TransformSchemaSymbol(transformation, node, ports);
        }

        protected PortOrientation<Vector2> GetPortOrientation(IConnectionPort port)
        {
            return Products.Helper.AppearanceSchemaSymbolPortData(port);
        }

        protected ISceneNode<Vector2> GetNode(Product product)
        {
            return Products.Helper.SchemaSymbolNode(product);
        }
        #endregion

        /// <summary>
        /// Same rule as the 3D reactor, but for schema symbol port data paths.
        /// </summary>
        protected override bool NeedsToUpdateNodes(EventArgs e)
        {
            string lastName = e.LastSubArguments().SinglePropertyName();
            if (lastName == "Position")
            {
                lastName = e.PropertyName();
                return lastName.EndsWith("AppearanceSchemaSymbolPortData.Position") ||
lastName.EndsWith("AppearanceSchemaSymbolPortData.Rotation");
            }


            return false;
        }

        /// <summary>
        /// 2D counterpart of the 3D reactor, with no quarter turn. It rotates the second symbol to
        /// the first port's direction, then translates. It returns false for non-Product owners or
        /// missing port data or nodes.
        /// </summary>
        protected override bool DoWork(IConnectionPort firstPort, IConnectionPort secondPort)
        {
            // this connection will be used for product and production (connections between appearances)
            //  we will check that new appearances have same position and direction
            Product firstProduct = firstPort.Owner as Product;
            Product secondProduct = secondPort.Owner as Product;
            if (firstProduct == null || secondProduct == null)
            {
                return false;
            }

            PortOrientation<Vector2> firstPortData = GetPortOrientation(firstPort);
            PortOrientation<Vector2> secondPortData = GetPortOrientation(secondPort);
            if (firstPortData == null || secondPortData == null)
            {
                return false;
            }
            bool changePosition = !firstPortData.Position.VectorEqual(secondPortData.Position);

            bool changeDirection = !firstPortData.Direction.VectorEqual(secondPortData.Direction);


            // Returns before the nodes are looked up, so aligned ports succeed even without symbol
            // nodes.
            if (!changePosition && !changeDirection)
            {
                return true;
            }

            ISceneNode<Vector2> firstNode = GetNode(firstProduct);
            ISceneNode<Vector2> secondNode = GetNode(secondProduct);
            if (firstNode == null || secondNode == null)
            {
                return false;
            }

            // we need to change second appearance and all positions are calculated for second appearance
            IList<IConnectionPort> secondPortsWithRegion = Products.Helper.Ports(secondProduct);
            if (changeDirection)
            {
                // we need to rotate secondAppearance
                SkipProductPortChange = firstProduct;

                // Rotation about the second port's position that maps the second port's direction onto the
                // first's.
                MatrixD2 transformationRotate = MatrixD2.Rotation(secondPortData.Direction, firstPortData.Direction, secondPortData.Position);
                Transform(transformationRotate, secondNode, secondPortsWithRegion);

                SkipProductPortChange = null;
            }


            if (changePosition)
            {
                // For example, first at (5, 3) and second at (2, 3) gives a move of (3, 0).
                Vector2 difference = firstPortData.Position - secondPortData.Position;
                SkipProductPortChange = firstProduct;

                MatrixD2 transformationTranslate = MatrixD2.Translation(difference);
                Transform(transformationTranslate, secondNode, secondPortsWithRegion);

                SkipProductPortChange = null;
            }
            return true;
        }


        #region Activator
        /// <summary>
        /// Serialize writes nothing, so restoring just creates a new instance.
        /// </summary>
        public new class Activator : IObjectActivator
        {
            public bool CanFillProperties => false;

            public object CreateObject(IDeserializationData data)
            {
                return new SchemaSymbolConnectionReactor();
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                
            }
        }
        #endregion
    }
}
