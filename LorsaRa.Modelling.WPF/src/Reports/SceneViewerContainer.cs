/*
 * Builds a report table that shows a scene through one or more scene viewers sized to a page cell.
 * When the report signals that the flow document is ready, RegenerateContent reads the viewer size
 * and the bounding box of the content node, which may first be moved into view space. It then
 * either tiles the scene at a fixed scale, one table row per tile, or fits the whole scene into a
 * single viewer. Each viewer host gets a camera from the subclass, stored in CameraProperty and
 * copied onto its render window when that window is added. Content is built only once, because the
 * _contentRegenerated flag blocks later calls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.WPF.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.UI.WPF.Reports;

using Point = System.Windows.Point;

namespace LorsaRa.Modelling.WPF.Reports
{
    /// <summary>
    /// Subclasses decide how a bounding box becomes a 2D size and centre, and how cameras, viewer
    /// hosts, view transformations and render window containers are built.
    /// </summary>
    public abstract class SceneViewerContainer<V> : Table, IReportControl where V : struct, IVector<V, double>
    {
        /// <summary>
        /// Set on each viewer host before its render window exists, then read back in
        /// OnRenderWindowAdded.
        /// </summary>
        public static readonly DynamicProperty CameraProperty =
          DynamicProperty.Register<ICameraNode<V>>("Camera", null);

        public static readonly DependencyProperty SceneProperty = DependencyProperty.Register(
            "Scene",
            typeof(ISceneNode<V>),
            typeof(SceneViewerContainer<V>));

        /// <summary>
        /// Size.Empty means the size is not known yet, and RegenerateContent does nothing until it
        /// is set. The value includes the border, which RegenerateContent subtracts.
        /// </summary>
        public static readonly DependencyProperty SingleViewerSizeProperty =
            DependencyProperty.Register(
            "SingleViewerSize",
            typeof(Size),
            typeof(SceneViewerContainer<V>),
            new PropertyMetadata(Size.Empty));

        /// <summary>
        /// NaN selects the fit-to-viewer layout. Any other value is used as the scale denominator,
        /// for example 100 gives the label "1:100" and tiles of 100 times the viewer's physical
        /// size.
        /// </summary>
        public static readonly DependencyProperty InverseRatioProperty = DependencyProperty.Register(
            "InverseRatio",
            typeof(double),
            typeof(SceneViewerContainer<V>),
            new PropertyMetadata(double.NaN));


        /// <summary>
        /// Vertical swaps the tile width and height and rotates the scale label by 90 degrees.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation",
            typeof(Orientation),
            typeof(SceneViewerContainer<V>),
            new PropertyMetadata(Orientation.Horizontal));

        /// <summary>
        /// Passed unchanged to every render window container this control creates.
        /// </summary>
        public static readonly DependencyProperty RenderWindowContextProperty = DependencyProperty.Register(
            "RenderWindowContext",
            typeof(string),
            typeof(SceneViewerContainer<V>),
            new PropertyMetadata("Report"));
      
        /// <summary>
        /// Set only after table rows have been added, so an early return leaves it false and a
        /// later OnFlowDocumentReady can try again.
        /// </summary>
        private bool _contentRegenerated;

        public SceneViewerContainer()
        {
            // Registers with Report so the IReportControl callbacks below can be delivered to this
            // instance.
            Report.AddReportControl(this);
            CellSpacing = 0.0;
        }

        public ISceneNode<V> Scene
        {
            get { return (ISceneNode<V>) GetValue(SceneProperty); }
            set { SetValue(SceneProperty, value); }
        }

        public Size SingleViewerSize
        {
            get { return (Size) GetValue(SingleViewerSizeProperty); }
            set { SetValue(SingleViewerSizeProperty, value); }
        }

        public double InverseRatio
        {
            get { return (double) GetValue(InverseRatioProperty); }
            set { SetValue(InverseRatioProperty, value); }
        }

        public Orientation Orientation
        {
            get { return (Orientation) GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public string RenderWindowContext
        {
            get { return (string)GetValue(RenderWindowContextProperty); }
            set { SetValue(RenderWindowContextProperty, value); }
        }

        /// <summary>
        /// The only callback that does work here; repeated calls are harmless because
        /// RegenerateContent returns once content exists.
        /// </summary>
        public virtual void OnFlowDocumentReady()
        {
            RegenerateContent();
        }

        public virtual void OnPageConnected()
        {
        }

        public virtual void OnPageDisconnected()
        {
        }

        /// <summary>
        /// Returns the extent to frame, with X1 as width and X2 as height in the plane the camera
        /// looks at.
        /// </summary>
        protected abstract Vector2 GetSceneSize(IBoundingBox<V> sceneBoundingBox);

        protected abstract Vector2 GetSceneCenter(IBoundingBox<V> sceneBoundingBox);
        protected abstract ICameraNode<V> CreateCamera(double width, double x, double y, ITransformation<V, double> view);

        protected abstract SceneViewerHost<V> CreateSceneViewer();

        protected abstract ITransformation<V, double> GetViewTransformation(ISceneNode<V> scene);

        /// <summary>
        /// Copies the camera stored on the host in CreateRenderWindowContainer onto the scene
        /// viewer of the newly added render window.
        /// </summary>
        protected virtual void OnRenderWindowAdded(object sender, EventArgs e)
        {
            SceneViewerHost<V> viewer = sender as SceneViewerHost<V>;
            viewer.CurrentRenderWindow.SceneViewer.Camera = viewer.GetValue(CameraProperty, true) as ICameraNode<V>;
        }

        protected abstract RenderWindowContainerBase<V> CreateRenderWindowContainer(
            ISceneViewerHost<V> viewer, string context);

        /// <summary>
        /// Only used for framing; the viewers themselves always receive the whole Scene.
        /// </summary>
        protected virtual ISceneNode<V> GetContentNode()
        {
            return Scene;
        }

        private void RegenerateContent()
        {
            if (_contentRegenerated)
                return;

            // SceneViewerSize is available after page is loaded
            Size size = SingleViewerSize;
            // Empty until the page is loaded, so nothing is built on an earlier call.
            if (size.IsEmpty)
                return;

            Thickness border = BorderThickness;
            // Removes the border so cameras map onto the inner area, for example 400 points with
            // 1-point borders on the left and right leaves 398.
            size.Width = size.Width - border.Left - border.Right;
            size.Height = size.Height - border.Top - border.Bottom;

            // Scene is available after page is loaded
            ISceneNode<V> contentNode = GetContentNode();
            // A null node or a border that uses up all the space leaves the table empty and the
            // flag unset.
            if (TypeHelper.IsNull(contentNode) || size.Width <= 0 || size.Height <= 0)
                return;

            ITransformation<V, double> view = GetViewTransformation(contentNode);
            IBoundingBox<V> bb = contentNode.GlobalBoundingBox;
            if (bb == null)
                return;

            // Moving the box into view space makes size and centre match what the camera sees,
            // such as a 2D scene rotated a quarter turn.
            if (view != null)
                bb = LorsaRa.Math.LinearAlgebra.Geometry.Helper.TransformClone(bb, view);

            Vector2 sceneSize = GetSceneSize(bb);
            // A zero size leaves nothing to frame.
            if (sceneSize.IsZero)
                return;

            // Replaces a non-positive extent on one axis with 0.001 so the later ratio and
            // tile-count divisions stay finite. Because of the else, only one axis is patched.
            if (sceneSize.X1 <= 0)
                sceneSize.X1 = 0.001;
            else if (sceneSize.X2 <= 0)
                sceneSize.X2 = 0.001;

            Vector2 sceneCenter = GetSceneCenter(bb);
            // The top-left corner, with y growing upward: centre (10, 5) and size (4, 2) give (8,
            // 6).
            Vector2 sceneOrigin = new Vector2(
                sceneCenter.X1 - sceneSize.X1 / 2,
                sceneCenter.X2 + sceneSize.X2 / 2);

            double invertRatio = InverseRatio;
            if (!double.IsNaN(invertRatio))
            {
                // The tile extent in scene units is viewer points times WPFPointToMeter times the
                // scale denominator. numberWidth keeps the unswapped width and becomes the camera
                // width for every tile.
                double cameraWidth = size.Width * LorsaRa.Common.Helper.WPFPointToMeter * invertRatio;
                double cameraHeight = size.Height * LorsaRa.Common.Helper.WPFPointToMeter * invertRatio;
                double numberWidth = cameraWidth;
                // In vertical orientation a tile covers the page turned sideways, so its scene
                // width and height trade places.
                if (Orientation == Orientation.Vertical)
                    LorsaRa.Common.Helper.Swap(ref cameraWidth, ref cameraHeight);
                // Tiles needed per axis, rounded up: a scene 25 wide with 10-wide tiles needs 3.
                int widthCount = (int) System.Math.Ceiling(sceneSize.X1/cameraWidth);
                int heightCount = (int) System.Math.Ceiling(sceneSize.X2/cameraHeight);
                // With a single tile on an axis, its extent shrinks to the scene's, so
                // ComputeOrigin centres that tile exactly on the scene.
                if (heightCount == 1)
                    cameraHeight = sceneSize.X2;
                if (widthCount == 1)
                    cameraWidth = sceneSize.X1;
                double offX, offY;
                // offX and offY receive the centre of the top-left tile.
                ComputeOrigin(sceneSize, sceneOrigin, cameraWidth, cameraHeight, widthCount, heightCount, out offX, out offY);
                var trg = new TableRowGroup();
                // Index i steps right in x and j steps down in y. Every tile gets its own table
                // row, so tiles stack on the page column by column.
                for (int i = 0; i < widthCount; i++)
                    for (int j = 0; j < heightCount; j++)
                    {
                        // Each tile centre is offset from the first tile's centre by whole tile
                        // sizes.
                        RenderWindowContainerBase<V> renderWindowContainer = CreateRenderWindowContainer(
                          view, new Vector2(offX + cameraWidth * i, offY - cameraHeight * j), numberWidth, size);

                        StackPanel panel = new StackPanel() {Orientation = Orientation.Horizontal, 
                            HorizontalAlignment = HorizontalAlignment.Left, 
                            VerticalAlignment = VerticalAlignment.Bottom,
                            Margin = new Thickness(5,5,0,0)
                        };

                        // The position map is only shown when the scene is split into more than
                        // one tile.
                        if (widthCount > 1 || heightCount > 1)
                        {
                            SceneViewerPositionControl positionControl = new SceneViewerPositionControl();
                            positionControl.WidthCount = widthCount;
                            positionControl.HeightCount = heightCount;
                            positionControl.WidthIndex = i;
                            positionControl.HeightIndex = j;
                            panel.Children.Add(positionControl);
                        }

                        // Uses default double formatting, for example "1:100" or "1:12.5".
                        var scaleRatio = "1:" + invertRatio;

                        switch (Orientation)
                        {
                            case Orientation.Horizontal:
                                panel.Children.Add(
                                new TextBlock()
                                {
                                    Text = scaleRatio,
                                    HorizontalAlignment = HorizontalAlignment.Right,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    Margin = new Thickness(5, 0, 0, 0)
                                });
                                break;
                            // The label is rotated a quarter turn to read along the sideways page.
                            case Orientation.Vertical:
                                panel.Children.Add(
                                new TextBlock()
                                {
                                    Text = scaleRatio,
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    VerticalAlignment = VerticalAlignment.Bottom,
                                    LayoutTransform = new RotateTransform(90)
                                });
                                break;
                        }


                        // The Grid stacks the label panel on top of the viewer, and the panel's
                        // alignment places it at the bottom left.
                        Grid grid = new Grid();
                        var textExtrusion = panel;
                        grid.Children.Add(renderWindowContainer);

                        if(textExtrusion != null)
                            grid.Children.Add(textExtrusion);

                        var row = new TableRow();
                        row.Cells.Add(new TableCell(new BlockUIContainer(grid)));
                        trg.Rows.Add(row);
                    }
                RowGroups.Add(trg);
            }
            else
            {
                // Fit branch, where the scene is widened to the viewer's aspect ratio. For
                // example, a 10 by 10 scene in a 400 by 200 viewer gives ratios 1 and 2, so the
                // camera width becomes 20.
                double cameraWidth = sceneSize.X1;
                double cameraHeight = sceneSize.X2;
                var sceneRatio = cameraWidth / cameraHeight;
                var viewerRatio = size.Width / size.Height;
                // center whole scene inside window
                if (sceneRatio < viewerRatio)
                    cameraWidth *= viewerRatio / sceneRatio;

                // set minimal size to viewer window
                var minSize = size.Width * LorsaRa.Common.Helper.WPFPointToMeter;
                // Keeps the camera at least as wide as the viewer's physical width, so small
                // scenes are never magnified beyond true size.
                if (cameraWidth < minSize)
                    cameraWidth = minSize;                

                // The single viewer is centred on the scene centre.
                RenderWindowContainerBase<V> renderWindowContainer =
                  CreateRenderWindowContainer(view, sceneCenter, cameraWidth, size);

                var row = new TableRow();
                row.Cells.Add(new TableCell(new BlockUIContainer(renderWindowContainer)));
                var rowGroup = new TableRowGroup();
                rowGroup.Rows.Add(row);
                RowGroups.Add(rowGroup);
            }

            // Reached only after rows were added, which stops duplicate tables on later calls.
            _contentRegenerated = true;
        }


        /// <summary>
        /// Creates one viewer host and its camera, wires up events and sizes the container to the
        /// viewer area, not the scene.
        /// </summary>
        private RenderWindowContainerBase<V> CreateRenderWindowContainer(
            ITransformation<V, double> view, Vector2 sceneCenter, double cameraWidth, Size viewerSize)
        {
            SceneViewerHost<V> viewer = CreateSceneViewer();
            ICameraNode<V> camera = CreateCamera(cameraWidth, sceneCenter.X1, sceneCenter.X2, view);
            // Also set the camera on the viewer, because it is needed in the the RenderWindow constructor 
            viewer.SetValue(CameraProperty, camera);
            viewer.RenderWindowAdded += OnRenderWindowAdded;
            // OnDisposed undoes both subscriptions when the host is disposed.
            viewer.Disposed += OnDisposed;
            // Always the full Scene, even when GetContentNode returns another node.
            viewer.Scene = Scene;

            // Calls the abstract overload so the subclass can pick the concrete container type.
            RenderWindowContainerBase<V> container = CreateRenderWindowContainer(viewer, RenderWindowContext);
            container.Width = viewerSize.Width;
            container.Height = viewerSize.Height;
            return container;
        }

        /// <summary>
        /// Unhooks both handlers so a disposed host keeps no reference to this control through its
        /// events.
        /// </summary>
        private void OnDisposed(object sender, EventArgs e)
        {
            (sender as SceneViewerHost<V>).Disposed -= OnDisposed;
            (sender as SceneViewerHost<V>).RenderWindowAdded -= OnRenderWindowAdded;
        }

        /// <summary>
        /// Starts at the centre of a tile placed in the scene's top-left corner, then shifts by
        /// half the overhang so a multi-tile grid is centred on the scene. For a scene 25 wide with
        /// three 10-wide tiles, the overhang is -5, so originX moves 2.5 left and the grid extends
        /// 2.5 past each side.
        /// </summary>
        private static void ComputeOrigin(Vector2 sceneSize, Vector2 sceneOrigin, double cameraWidth, double cameraHeight, int widthCount, int heightCount,
          out double originX, out double originY)
        {
            originX = sceneOrigin.X1 + cameraWidth/2;
            originY = sceneOrigin.X2 - cameraHeight/2;

            if (widthCount > 1)
                originX += (sceneSize.X1 - cameraWidth*widthCount)*0.5;
            if (heightCount > 1)
                originY -= (sceneSize.X2 - cameraHeight*heightCount)*0.5;
        }
    }
}
