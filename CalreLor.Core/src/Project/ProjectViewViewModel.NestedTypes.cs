/*
 * Provides helpers nested in the project view model: default 2D point and dimension materials
 * built from DefaultColor, a scene editor that advances animations before rendering, holders for
 * drag state, and a step that applies the results of busbar cuts. The scene editor subscribes to
 * each render window's BeforeRendering event when the window is added and unsubscribes when it is
 * removed. On every frame it updates the shared AnimationManager and flags all windows for redraw
 * while any animation remains. ProcessBusbarData takes the BusbarData entries gathered during a
 * drag and rewrites each busbar's appearances and used length.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.MVVM;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Animations;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.WorkingPlane;
using LorsaRa.Products;

namespace CalreLor.Core.Project
{
    public abstract partial class ProjectViewViewModel : SimpleViewModelBase<Project>, IWeakEventListener
    {
        #region Materials
        private IMaterial<Vector2> CreateDefaultPointMaterial()
        {
            return Helper.CreateDefaultPointMaterial(DefaultColor);
        }
        private SurfaceMaterial<Vector2> CreateDefaultDimensionMaterial()
        {
            return Helper.CreateDimensionMaterial(DefaultColor);
        }
        #endregion

        #region SceneEditor

        /// <summary>
        /// The scene editor for the ProjectViewViewModel.
        /// </summary>
        public class SceneEditor : SceneEditorHost
        {
            private AnimationManager _animationManager;

            public SceneEditor(SceneViewMode viewMode, AnimationManager animationManager)
            {
                SceneViewMode = viewMode;
                // Kept for OnBeforeRendering. Each attached window raises its own event, so with
                // two windows Update runs twice per pair of frames.
                this._animationManager = animationManager;
            }

            public SceneViewMode SceneViewMode { get; }

            protected override WorkingPlane<Vector2> CreateDefaultWorkingPlane()
            {
                WorkingPlane<Vector2> wp = base.CreateDefaultWorkingPlane();
                // Replaces the base plane's material with a gray curve material that uses the
                // shared 2D mesh parameters.
                wp.Material = new CurveMaterial<Vector2>(1,
                                                         new ColorBrush(Colors.Gray),
                                                         null, Helper.MeshParameters2D);
                return wp;
            }

            protected override void DoAddRenderWindow(RenderWindow<Vector2> renderWindow)
            {
                base.DoAddRenderWindow(renderWindow);

                renderWindow.Host.BeforeRendering += OnBeforeRendering;
            }
            protected override void DoRemoveRenderWindow(RenderWindow<Vector2> renderWindow)
            {
                base.DoRemoveRenderWindow(renderWindow);

                // Mirrors the subscription in DoAddRenderWindow, so a removed window no longer
                // drives animation updates or keeps this editor referenced through its host.
                renderWindow.Host.BeforeRendering -= OnBeforeRendering;
            }
            private void OnBeforeRendering(object sender, EventArgs e)
            {
                _animationManager.Update();
                // Update runs before this check, so an animation that finishes on this tick no
                // longer forces redraws. While any animation remains, every window is flagged, not
                // only the sender.
                if (_animationManager.HasAnimations())
                {
                    foreach (var renderWindow in RenderWindows)
                    {
                        renderWindow.Host.NeedsRedraw = true;
                    }
                }
            }
        }
        #endregion

        #region Nested Drag Related Object

        /// <summary>
        /// Holds one busbar touched by a cut: the node it was shown with, the cut piece, an
        /// optional remainder, and the length to record as used.
        /// </summary>
        private class BusbarData
        {
            public Product Busbar { get; set; }
            public ISceneNode<Vector2> OriginalNode { get; set; }
            public ISceneNode<Vector2> CuttedPart { get; set; }
            public ISceneNode<Vector2> RemainingPart { get; set; }
            public double UsedLength { get; set; }
        }
        private class DragData
        {
            public DragData()
            {
                ComponentItems = new List<ComponentItem>();
                BusbarData = new List<BusbarData>();
                DraggedNodes = new List<ISceneNode<Vector2>>();
            }
            public List<ComponentItem> ComponentItems { get; }
            public List<BusbarData> BusbarData { get; }
            public List<ISceneNode<Vector2>> DraggedNodes { get; }
            public bool StopDraggingIfButtonIsNotPressed { get; set; }
            public double MeasuredDistance { get; set; }

            public void Clear()
            {
                MeasuredDistance = 0;
                // After Clear this flag is true, but a newly constructed DragData leaves it false
                // until Clear is called.
                StopDraggingIfButtonIsNotPressed = true;
                ComponentItems.Clear();
                BusbarData.Clear();
                DraggedNodes.Clear();
            }
        }

        #endregion

        #region Static Methods
        private static void ProcessBusbarData(List<BusbarData> busbars)
        {
            foreach (var busbarData in busbars)
            {
                Product busbar = busbarData.Busbar;
                // Finds the appearance that shows the original node. A busbar without one is
                // skipped entirely, and its used length is left unchanged.
                SceneNodeAppearance<Vector2> cadApp = busbar.Appearances.OfType<SceneNodeAppearance<Vector2>>()
                    .FirstOrDefault(a => a.SceneNode == busbarData.OriginalNode);
                if (cadApp != null)
                {
                    // The old appearance is removed, and the cut piece, plus the remainder when
                    // there is one, are added with its name and tag.
                    busbar.Appearances.Remove(cadApp);
                    busbar.Appearances.Add(new SceneNodeAppearance<Vector2>(busbarData.CuttedPart, cadApp?.Name, cadApp.Tag));
                    if (busbarData.RemainingPart != null)
                    {
                        busbar.Appearances.Add(new SceneNodeAppearance<Vector2>(busbarData.RemainingPart, cadApp?.Name, cadApp.Tag));
                    }
                    busbarData.Busbar.SetValue(Helper.UsedLengthProperty, busbarData.UsedLength);
                }
            }
        }
        #endregion
    }
}
