/*
 * Supplies the highlighted and selected versions of 2D materials. Each version is recoloured with
 * one shared selecting brush, and curves and surface wires also get a dash style: one style for
 * highlighting and another for selection. Surfaces drawn by the overheating viewer keep their
 * look, and material types not handled here fall back to the base class. Text materials only take
 * the selecting colour.
 */
using LorsaRa.Common.Colors;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Views;

namespace CalreLor.Core.Project
{
    public class SceneViewMode : SceneViewMode<Vector2>
    {
        #region constructors

        public SceneViewMode(IMaterial<Vector2> defaultMaterial, TextMaterial<Vector2> defaultTextMaterial)
            : base(defaultMaterial, defaultTextMaterial)
        {
            // The brush and the dash styles are created once and reused by every derived material.
            SelectingBrush = new ColorBrush(new ColorSRGB(120, 214, 245));

            SelectedCurveStyle = new CurveDashStyle(0, 5, 5);
            HighlightedCurveStyle = new CurveDashStyle(0, 3, 3);
        }

        #endregion

        #region properties

        public ColorBrush SelectingBrush { get; }

        public CurveDashStyle SelectedCurveStyle { get; }

        public CurveDashStyle HighlightedCurveStyle { get; }

        #endregion

        #region SceneViewMode<Vector2>

        /// <summary>
        /// Surface cases work as follows. An image fill is replaced by the selecting brush and gets
        /// a dashed wire of thickness 1. A hatch fill is kept and gets that same wire. A surface
        /// without a wire only takes the selecting fill. A wired surface keeps its wire thickness
        /// and mesh parameters but is recoloured and dashed.
        /// </summary>
        public override IMaterial<Vector2> HighlightingMaterial(ISceneNodeView<Vector2> sceneNodeView, IMaterial<Vector2> material)
        {
            if (material is SurfaceMaterial<Vector2>)
            {
                if (sceneNodeView.SceneNodeViewer is D3D9RenderingBackend.OverHeatingViewer)
                {
                    // Do not highlight heat.

                    return material;
                }

                var surfaceMaterial = material as SurfaceMaterial<Vector2>;

                if (surfaceMaterial.Fill is ImageSourceBrush)
                {
                    var wire = new CurveMaterial<Vector2>(1d, SelectingBrush, HighlightedCurveStyle, Helper.MeshParameters2D);

                    // The mode becomes SurfaceWire whatever the original mode was, so that the new
                    // wire is part of the material.
                    return new SurfaceMaterial<Vector2>(SurfaceModes.SurfaceWire, SelectingBrush, surfaceMaterial.MeshParameters, wire);
                }
                else if (surfaceMaterial.Fill is HatchBrush)
                {
                    var wire = new CurveMaterial<Vector2>(1d, SelectingBrush, HighlightedCurveStyle, Helper.MeshParameters2D);

                    // The hatch fill itself is kept unchanged; only the added wire carries the
                    // highlight colour.
                    return new SurfaceMaterial<Vector2>(SurfaceModes.SurfaceWire, surfaceMaterial.Fill, surfaceMaterial.MeshParameters, wire);
                }
                else if(surfaceMaterial.Wire == null)
                {
                    return new SurfaceMaterial<Vector2>(surfaceMaterial.Mode, SelectingBrush, surfaceMaterial.MeshParameters, wire: null);
                }
                else
                {
                    var wire = new CurveMaterial<Vector2>(surfaceMaterial.Wire.Thickness, SelectingBrush, HighlightedCurveStyle, surfaceMaterial.Wire.MeshParameters);

                    return new SurfaceMaterial<Vector2>(surfaceMaterial.Mode, SelectingBrush, surfaceMaterial.MeshParameters, wire);
                }
            }
            else if (material is CurveMaterial<Vector2>)
            {
                var curveMaterial = material as CurveMaterial<Vector2>;

                // Curves keep their thickness and mesh parameters, and only the colour and dash
                // change; points below keep their size and shape.
                return new CurveMaterial<Vector2>(curveMaterial.Thickness, SelectingBrush, HighlightedCurveStyle, curveMaterial.MeshParameters);
            }
            else if (material is PointMaterial<Vector2>)
            {
                var pointMaterial = material as PointMaterial<Vector2>;

                return new PointMaterial<Vector2>(pointMaterial.Size, pointMaterial.Shape, SelectingBrush);
            }

            return base.HighlightingMaterial(sceneNodeView, material);
        }

        /// <summary>
        /// Unlike highlighting, selection keeps an image fill, rebuilt from the same image source,
        /// and has no hatch branch, so hatched surfaces follow the wire rules below. Selection uses
        /// SelectedCurveStyle instead of HighlightedCurveStyle.
        /// </summary>
        public override IMaterial<Vector2> SelectingMaterial(ISceneNodeView<Vector2> sceneNodeView, IMaterial<Vector2> material)
        {
            if (material is SurfaceMaterial<Vector2> surfaceMaterial)
            {
                if (sceneNodeView.SceneNodeViewer is D3D9RenderingBackend.OverHeatingViewer)
                {
                    // Do not select heat.

                    return material;
                }

                if (surfaceMaterial.Fill is ImageSourceBrush)
                {
                    var imageSourceBrush = surfaceMaterial.Fill as ImageSourceBrush;
                    var wire = new CurveMaterial<Vector2>(1d, SelectingBrush, SelectedCurveStyle, Helper.MeshParameters2D);

                    return surfaceMaterial.CloneWithChange(SurfaceModes.SurfaceWire, wire,
                                                           new ImageSourceBrush(imageSourceBrush.ImageSource, 0.5));
                }
                else if(surfaceMaterial.Wire != null)
                {
                    // An existing wire is cloned with the selected dash style and the selecting
                    // brush rather than being rebuilt.
                    return surfaceMaterial.CloneWithChange(surfaceMaterial.Wire.CloneWithChange(SelectedCurveStyle, -1, SelectingBrush));
                }
                else
                {
                    // A surface without a wire gains one of thickness 1; only the wire is passed
                    // to the clone.
                    return surfaceMaterial.CloneWithChange(new CurveMaterial<Vector2>(1d, SelectingBrush, SelectedCurveStyle, Helper.MeshParameters2D));
                }
            }
            else if (material is CurveMaterial<Vector2>)
            {
                var curveMaterial = material as CurveMaterial<Vector2>;

                return new CurveMaterial<Vector2>(curveMaterial.Thickness, SelectingBrush, SelectedCurveStyle, curveMaterial.MeshParameters);
            }
            else if (material is PointMaterial<Vector2>)
            {
                var pointMaterial = material as PointMaterial<Vector2>;

                return new PointMaterial<Vector2>(pointMaterial.Size, pointMaterial.Shape, SelectingBrush);
            }

            return base.SelectingMaterial(sceneNodeView, material);
        }

        #endregion

        #region text materials

        /// <summary>
        /// Highlighted and selected text look the same: the size is kept and only the colour
        /// changes to the selecting brush colour.
        /// </summary>
        public override TextMaterial<Vector2> HighlightingMaterial(ISceneNodeView<Vector2> sceneNodeView, TextMaterial<Vector2> material)
        {
            return material.CloneWithChange(material.Size, SelectingBrush.Color);
        }

        public override TextMaterial<Vector2> SelectingMaterial(ISceneNodeView<Vector2> sceneNodeView, TextMaterial<Vector2> material)
        {
            return material.CloneWithChange(material.Size, SelectingBrush.Color);
        }

        #endregion
    }
}
