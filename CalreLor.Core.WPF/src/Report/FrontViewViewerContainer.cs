/*
 * Builds the scene that a report's front view is drawn from. Each change of FrontViewScene passes
 * the new scene and the current project to SetupSceneAndOrientation. That method takes the result
 * of CloneOrDefault, clears its transformation and gives text nodes tagged "SYMBOL" the report's
 * front view font size. It then sizes a page border from the report's and the front view's
 * orientations and fits the scene into the border's inner box. The fitted scene and the border
 * become the base container's Scene, and Orientation is set to match.
 */
using System.Linq;
using System.Windows;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Reports;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.WPF.Reports;
using LorsaRa.UI.WPF.Reports;

using CalreLor.Core.Project;
using CalreLor.Core.Report;
using CalreLor.Core.WPF;

using ReportSettingsData = CalreLor.Core.Report.ReportSettingsData;

namespace CalreLor.Core.WPF.Report
{
    public class FrontViewViewerContainer: ScissorNodeViewerContainer
    {
        /// <summary>
        /// Defaults to null; each change runs OnFrontViewSceneChanged, which rebuilds Scene from
        /// the new value.
        /// </summary>
        public static readonly DependencyProperty FrontViewSceneProperty = DependencyProperty.Register(nameof(FrontViewScene), typeof(ISceneNode<Vector2>), typeof(FrontViewViewerContainer), new PropertyMetadata(null, OnFrontViewSceneChanged));

        public ISceneNode<Vector2> FrontViewScene { get { return (ISceneNode<Vector2>)GetValue(FrontViewSceneProperty); } set { SetValue(FrontViewSceneProperty, value); } }

        private void SetupSceneAndOrientation(ISceneNode<Vector2> frontViewScene, Project.Project project)
        {
            // Without a scene or a current project nothing is built, and the previous Scene and
            // Orientation stay as they are.
            if(frontViewScene == null || project == null)
                return;

            // The CloneOrDefault result is what gets restyled and fitted below; clearing its
            // Transformation makes the translation and scaling built below the only ones applied
            // to it.
            frontViewScene = frontViewScene.CloneOrDefault();
            frontViewScene.Transformation = null;

            PageBorderNode pageBorderNode = null;
            PageSize pageSize = project.ReportSettings.PageSize;
            IBoundingBox<Vector2> boundingBox = frontViewScene.BoundingBox;
            // Without a bounding box there is nothing to fit, so no Scene is set.
            if(boundingBox == null)
                return;

            // Null when there is no current viewer or report, or when its settings are of another
            // type; the font change below is then skipped.
            ReportSettingsData reportSettingsData = LorsaRa.UI.WPF.Reports.ReportViewer.Current?.Report?.ReportSettings as ReportSettingsData;
            if(reportSettingsData != null)
            {
                foreach(TextNode<Vector2> text in (frontViewScene.ThisAndAllChildren().OfType<TextNode<Vector2>>()))
                {
                    // Only text tagged SYMBOL gets the front view font size; its colour is passed
                    // through unchanged.
                    if(text.Tag as string == "SYMBOL")
                        text.Material = text.Material.CloneWithChange(reportSettingsData.FrontViewPositionFontSize, text.Material.Color);
                }
            }

            // Half the scene's extent per axis, compared below with half the border's inner box.
            Vector2 boundingSize = boundingBox.HalfSize;

            PageOrientation orientation = project.ReportSettings.Value<PageOrientation>(Helper.FrontViewOrientationProperty);
            // Without a current report carrying these settings the project's own report settings,
            // which a report is given, decide the page orientation.
            if((reportSettingsData ?? project.ReportSettings).PageOrientation == PageOrientation.Landscape)
            {
                //Landscape
                if(orientation == PageOrientation.Landscape)
                {
                    //Landscape
                    pageBorderNode = new PageBorderNode(project, 1, true, false, pageSize.Width * LorsaRa.Common.Helper.WPFPointToMeter, pageSize.Height * LorsaRa.Common.Helper.WPFPointToMeter, Colors.Black);
                    // Across the four branches, the page size in WPF points is converted to
                    // meters. Width and height are kept when the report and front view
                    // orientations agree and swapped when they differ. Orientation is Vertical
                    // exactly when the front view is Landscape, and the base class rotates
                    // Horizontal views by a quarter turn.
                    Orientation = System.Windows.Controls.Orientation.Vertical;
                }
                else
                {
                    //Portrait
                    pageBorderNode = new PageBorderNode(project, 1, true, false, pageSize.Height * LorsaRa.Common.Helper.WPFPointToMeter, pageSize.Width * LorsaRa.Common.Helper.WPFPointToMeter, Colors.Black);
                    Orientation = System.Windows.Controls.Orientation.Horizontal;
                }
            }
            else
            {
                //Portrait
                if(orientation == PageOrientation.Portrait)
                {
                    //Portrait
                    pageBorderNode = new PageBorderNode(project, 1, true, false, pageSize.Width * LorsaRa.Common.Helper.WPFPointToMeter, pageSize.Height * LorsaRa.Common.Helper.WPFPointToMeter, Colors.Black);
                    Orientation = System.Windows.Controls.Orientation.Horizontal;
                }
                else
                {
                    //Landscape
                    pageBorderNode = new PageBorderNode(project, 1, true, false, pageSize.Height * LorsaRa.Common.Helper.WPFPointToMeter, pageSize.Width * LorsaRa.Common.Helper.WPFPointToMeter, Colors.Black);
                    Orientation = System.Windows.Controls.Orientation.Vertical;
                }
            }

            // Half of the border's inner box, the space the scene has to fit into.
            Vector2 boxHalfSize = pageBorderNode.InnerBoxSize / 2.0;
            if(boundingBox != null)
            {
                // Example: inner half size (0.1, 0.14) and scene half size (0.5, 0.2) give scale
                // (0.2, 0.7).
                Vector2 scale = new Vector2(boxHalfSize.X1 / boundingSize.X1, boxHalfSize.X2 / boundingSize.X2);
                Vector2 innerBoxCenter = pageBorderNode.InnerBoxCenter;
                // Moves the bounding box's Position onto the inner box centre, so the scaling
                // appended next, which is about that same centre, leaves it in place.
                MatrixD2 transformation = MatrixD2.Translation(innerBoxCenter - boundingBox.Position);
                // Taking the smaller axis keeps the aspect ratio, and the cap at 1 means a scene
                // is only shrunk, never enlarged; in the example above, min(1, 0.2) gives 0.2.
                double scaling = System.Math.Min(1, scale.AbsMinComponent);
                // Shrinks further to leave ScenePadding on both sides; with a padding of 0.05 the
                // 0.2 would become 0.2 / 1.1, about 0.18.
                scaling /= 1.0 + CalreLor.Core.Helper.ScenePadding * 2.0;
                transformation.Append(MatrixD2.Scaling(new Vector2(scaling, scaling), innerBoxCenter));
                frontViewScene.Transform(transformation);
            }

            // The border is a direct child of Scene, which is where SetOrientation in the base
            // class looks for it.
            Scene = new SceneNode<Vector2>(frontViewScene, pageBorderNode);
        }

        /// <summary>
        /// The project used is whatever the projects view model reports as current when the
        /// property changes.
        /// </summary>
        private static void OnFrontViewSceneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as FrontViewViewerContainer)).SetupSceneAndOrientation(e.NewValue as ISceneNode<Vector2>, AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel.GetCurrentProject() as Project.Project);
        }
    }
}
