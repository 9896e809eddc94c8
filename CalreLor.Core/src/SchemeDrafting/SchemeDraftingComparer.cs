using LorsaRa.Common;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Math.LinearAlgebra;
using System.Collections.Generic;

namespace CalreLor.Core.SchemeDrafting
{
    /// <summary>
    /// A cmparer used to sort components from top to bottom and from left to right.
    /// </summary>
    /// <seealso cref="System.Collections.Generic.IComparer{LorsaRa.Modelling.Scene.Nodes.ISceneNode{LorsaRa.Math.LinearAlgebra.Vector2}}" />
    public class SchemeDraftingComparer : IComparer<ISceneNode<Vector2>>
    {
        double _gridStep;

        ComponentDeploymentDirection _verticalDirection;
        ComponentHorizontalDeploymentDirection _horizontalDirection;

        /// <summary>
        /// Initializes a new instance of the <see cref="SchemeDraftingComparer" /> class.
        /// </summary>
        /// <param name="gridStep">The grid step.</param>
        /// <param name="verticalDirection">The vertical direction.</param>
        /// <param name="horizontalDirection">The horizontal direction.</param>
        public SchemeDraftingComparer(double gridStep, ComponentDeploymentDirection verticalDirection, ComponentHorizontalDeploymentDirection horizontalDirection)
        {
            _gridStep = gridStep;
            _verticalDirection = verticalDirection;
            _horizontalDirection = horizontalDirection;
        }

        /// <summary>
        /// Compares the specified nodes.
        /// </summary>
        /// <param name="a">The first node.</param>
        /// <param name="b">The second node.</param>
        /// <returns>
        /// A value less than 0 if node a is before node b, greater than 0 if node b is before node a, 0 if they are approximately equal.
        /// </returns>
        public int Compare(ISceneNode<Vector2> a, ISceneNode<Vector2> b)
        {
            var boundingBoxA = a.GlobalBoundingBox;
            var boundingBoxB = b.GlobalBoundingBox;
            if (boundingBoxA == null)
            {
                // A node without a bounding box sorts first. If both boxes are null, the nodes
                // are equal.
                return boundingBoxB == null ? 0 : -1;
            }
            if (boundingBoxB == null)
            {
                return 1;
            }

            var aPos = boundingBoxA.Position;
            var bPos = boundingBoxB.Position;

            // shoehorn: don't sort by y position in case poles are approximately in the same line, sort by x then
            int compared = 0;
            
            // Positions whose X2 values differ by no more than the grid step count as the same
            // row, so small vertical offsets fall through to ordering by X1.
            if (!aPos.X2.Equal(bPos.X2, _gridStep))
            {
                if (_verticalDirection == ComponentDeploymentDirection.FromTopToBottom)
                {
                    // With Up, a larger X2 comes first. The other branch negates the reversed
                    // comparison, which gives the same order, so both directions sort the same
                    // way.
                    compared = -aPos.X2.CompareTo(bPos.X2);
                }
                else
                {
                    compared = -bPos.X2.CompareTo(aPos.X2);
                }
            }

            // A result of 0 means the nodes are in the same row, so the X1 comparison decides
            // their order.
            if (compared != 0)
            {
                return compared;
            }

            if (_horizontalDirection == ComponentHorizontalDeploymentDirection.FromLeftToRight)
            {
                return aPos.X1.CompareTo(bPos.X1);
            }
            else
            {
                // Any direction other than LeftToRight is sorted right to left.
                return -aPos.X1.CompareTo(bPos.X1);
            }
        }

        /// <summary>
        /// Creates the new <see cref="SchemeDraftingComparer"/> from application settings.
        /// </summary>
        /// <returns></returns>
        public static SchemeDraftingComparer CreateFromApplicationSettings()
        {
            // The settings are read once here, so a comparer made earlier does not follow later
            // changes to the settings.
            var gridStep = LorsaRa.Common.ApplicationSettings.Instance.GetValue<double>(Helper.ModelGridStepProperty);
            var verticalDirection = ApplicationSettings.Instance.GetValue<ComponentDeploymentDirection>(Helper.ComponentVerticalDeploymentDirectionProperty);
            var horizontalDirection = ApplicationSettings.Instance.GetValue<ComponentHorizontalDeploymentDirection>(Helper.ComponentHorizontalDeploymentDirectionProperty);
            return new SchemeDraftingComparer(gridStep, verticalDirection, horizontalDirection);
        }
    }
}
