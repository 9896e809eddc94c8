/*
 * A 2D report viewer that can hide nodes lying outside a ScissorNode and turns the view a quarter
 * turn when Orientation is Horizontal. Once a render window is added, and if
 * UseVisibilityPredicate is true, NodeVisibilityPredicate filters which nodes its viewer draws.
 * The predicate keeps nodes whose global bounding box intersects the scissor node's and caches
 * that box until ScissorNode changes. When the flow document is ready, SetOrientation picks
 * Orientation from the page border's shape and the report's page orientation before the base class
 * continues.
 */
using System;
using System.Linq;
using System.Windows;

using LorsaRa.Common;
using LorsaRa.Common.Reports;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.WPF.Reports;
using LorsaRa.UI.WPF.Reports;

using CalreLor.Core.WPF;

using ReportSettingsData = CalreLor.Core.Report.ReportSettingsData;

namespace CalreLor.Core.WPF.Report
{
    public class ScissorNodeViewerContainer: SceneViewerContainer2D
    {
        public static readonly DependencyProperty ScissorNodeProperty = DependencyProperty.Register(nameof(ScissorNode), typeof(ISceneNode<Vector2>), typeof(ScissorNodeViewerContainer), new PropertyMetadata(null, OnScissorNodeChanged));
        public static readonly DependencyProperty UseVisibilityPredicateProperty = DependencyProperty.Register(nameof(UseVisibilityPredicate), typeof(bool), typeof(ScissorNodeViewerContainer), new PropertyMetadata(true));
        /// <summary>
        /// Only used for Horizontal orientation, where it reverses the direction of the quarter
        /// turn.
        /// </summary>
        public static readonly DependencyProperty HorizontalFlippedProperty = DependencyProperty.Register(nameof(HorizontalFlipped), typeof(bool), typeof(ScissorNodeViewerContainer), new PropertyMetadata(false));

        /// <summary>
        /// Global bounding box of ScissorNode, computed on the first predicate call and cleared by
        /// OnScissorNodeChanged so the next call recomputes it.
        /// </summary>
        private BoundingBox _scissorNodeBounding;

        public ISceneNode<Vector2> ScissorNode { get { return (ISceneNode<Vector2>)GetValue(ScissorNodeProperty); } set { SetValue(ScissorNodeProperty, value); } }
        public bool HorizontalFlipped { get { return (bool)GetValue(HorizontalFlippedProperty); } set { SetValue(HorizontalFlippedProperty, value); } }
        public bool UseVisibilityPredicate { get { return (bool)GetValue(UseVisibilityPredicateProperty); } set { SetValue(UseVisibilityPredicateProperty, value); } }

        public override void OnFlowDocumentReady()
        {
            // Set before the base call, so the base class's handling already sees the Orientation
            // derived from the page border.
            this.SetOrientation();
            base.OnFlowDocumentReady();
        }

        protected override ISceneNode<Vector2> GetContentNode()
        {
            // With a scissor node set, that node rather than the base class's choice is the
            // content node.
            return ScissorNode ?? base.GetContentNode();
        }

        protected override ITransformation<Vector2, double> GetViewTransformation(ISceneNode<Vector2> scene)
        {
            MatrixD2 rotation = MatrixD2.Identity;
            // Vertical keeps the identity; Horizontal turns by +90 degrees, or by -90 degrees when
            // HorizontalFlipped is true.
            if(Orientation == System.Windows.Controls.Orientation.Horizontal)
            {
                if(this.HorizontalFlipped)
                    rotation.Rotate(-global::System.Math.PI / 2.0);
                else
                    rotation.Rotate(global::System.Math.PI / 2.0);
            }

            return rotation;
        }

        protected override void OnRenderWindowAdded(object sender, EventArgs e)
        {
            base.OnRenderWindowAdded(sender, e);

            // When this is false, no predicate is assigned here.
            if(this.UseVisibilityPredicate)
                (sender as SceneViewerHost<Vector2>).CurrentRenderWindow.SceneViewer.VisibleNodePredicate = this.NodeVisibilityPredicate;
        }

        private bool NodeVisibilityPredicate(ISceneNode<Vector2> node)
        {
            // The root and parentless nodes always pass, so the tree above the content is never
            // hidden.
            if(node is SceneManager<Vector2>.RootNode || ((TypeHelper.IsNull(node.Parent))))
                return true;

            ISceneNode<Vector2> scissorNode = this.ScissorNode;
            if(TypeHelper.IsNull(scissorNode))
                return true;

            // A page border whose bounding box position differs from the scissor node's is hidden
            // even if it overlaps it.
            if(node is PageBorderNode && scissorNode.BoundingBox.Position != node.BoundingBox.Position)
                return false;

            if(this._scissorNodeBounding == null)
                this._scissorNodeBounding = scissorNode.GetBoundingBox(true, true, scissorNode.GlobalTransformation);

            BoundingBox nodeBounding = node.GetBoundingBox(true, true, node.GlobalTransformation);
            // If either box cannot be computed, the node is shown rather than hidden.
            if(TypeHelper.IsNull(this._scissorNodeBounding) || TypeHelper.IsNull(nodeBounding))
                return true;

            // Visibility is overlap of the two global boxes, tested with a tolerance of 1e-12.
            return this._scissorNodeBounding.Intersects(nodeBounding, 1e-12);
        }

        private void SetOrientation()
        {
            ReportSettingsData reportSettingsData = LorsaRa.UI.WPF.Reports.ReportViewer.Current?.Report?.ReportSettings as ReportSettingsData;
            ISceneNode<Vector2> sceneNode = this.Scene;
            // Without a scene or current report settings of this type, Orientation is left as it
            // is.
            if(sceneNode == null || reportSettingsData == null)
                return;

            // Uses the first page border among Scene's direct children; its width against its
            // height decides whether the page is landscape.
            PageBorderNode pageBorderNode = sceneNode.Children.OfType<PageBorderNode>().FirstOrDefault();
            bool isLandscape = pageBorderNode.Width > pageBorderNode.Height;

            // Net rule: Horizontal when the border's shape matches the report's page orientation,
            // Vertical when it does not.
            if(reportSettingsData.PageOrientation == PageOrientation.Landscape)
            {
                //Landscape
                if(isLandscape)
                {
                    //Landscape
                    Orientation = System.Windows.Controls.Orientation.Horizontal;
                }
                else
                {
                    //Portrait
                    Orientation = System.Windows.Controls.Orientation.Vertical;
                }
            }
            else
            {
                //Portrait
                if(isLandscape)
                {
                    //Portrait
                    Orientation = System.Windows.Controls.Orientation.Vertical;
                }
                else
                {
                    //Landscape
                    Orientation = System.Windows.Controls.Orientation.Horizontal;
                }
            }
        }

        /// <summary>
        /// Only the cached scissor box is dropped; the predicate rebuilds it from the new node on
        /// its next call.
        /// </summary>
        private static void OnScissorNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ScissorNodeViewerContainer)._scissorNodeBounding = null;
        }
    }
}
