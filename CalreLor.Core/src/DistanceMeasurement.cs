/*
 * Measures the distance between two clicked points in a 2D scene. The first left click fixes the
 * start point. Every cursor move then stretches a preview line to the cursor, shows its length in
 * millimetres as the message, and adds the line to the scene root if needed. The next click clears
 * the start. With AutoReset it waits for a new first point; without it the tool disables itself.
 * The preview line is excluded from snapping while the tool is enabled, and removed from the scene
 * when it is disabled. The state machine never advances on points and never finishes, so
 * measurement is driven only by these overrides.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using Helper = CalreLor.Core.Helper;

namespace CalreLor.Core
{
    /// <summary>
    /// Represents the distance measurement state machine.
    /// </summary>
    public class DistanceMeasurement : ObservableWithStateMachine<Vector2>
    {
        /// <summary>
        /// A NaN start point means no measurement is in progress; PointMoved and the click handler
        /// branch on it.
        /// </summary>
        private GeometryNode<Line> _lineNode;

        /// <summary>
        /// Constructor.
        /// </summary>
        public DistanceMeasurement() : base(false, true)
        {
            _lineNode = new GeometryNode<Line>(
                new Line(Vector2.NaN, Vector2.NaN),
                Core.Helper.CreateCurvePreviewMaterial());
        }

        /// <summary>
        /// Gets the name of the command.
        /// </summary>
        public override string Name => ResourceValue<string>.GetValue("Distance");

        /// <summary>
        /// Gets the measuring line.
        /// </summary>
        public GeometryNode<Line> MeasuringLine => _lineNode;

        #region Mouse Events
        protected override void OnSceneEditorLeftMouseDown()
        {
            base.OnSceneEditorLeftMouseDown();

            // First click of a pair: pin the start to the cursor.
            if (_lineNode.Geometry.Start.IsNaN())
            {
                _lineNode.Geometry.Start = Observable.CursorPositionInWorld;
            }
            else
            {
                if (this.AutoReset)
                {
                    // Clearing the start makes the next PointMoved remove the line and the next
                    // click begin a new measurement.
                    _lineNode.Geometry.Start = Vector2.NaN;
                    Message = ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmFirstPoint");
                }
                else
                {
                    _lineNode.Geometry.Start = Vector2.NaN;
                    // Without auto-reset the tool turns itself off after one measurement, which
                    // also removes the line through OnIsEnabledChanged.
                    IsEnabled = false;
                }
            }
        }

        protected override void PointMoved()
        {
            if (!_lineNode.Geometry.Start.IsNaN())
            {
                Vector2 pos = Observable.CursorPositionInWorld;
                // The world distance is multiplied by 1000 for the millimetre label, so 0.25
                // becomes "250.0 [mm]".
                Message = (_lineNode.Geometry.Start.Distance(pos) * 1000.0).ToString("F1") + " [mm]";
                _lineNode.Geometry.End = pos;
                // The Contains check keeps the node from being added again on every move.
                if (!Observable.SceneManager.Root.Children.Contains(_lineNode))
                    Observable.SceneManager.Root.Children.Add(_lineNode);
            }
            else
            {
                // Once no start point is set, the line is taken out of the scene.
                Observable.SceneManager.Root.Children.Remove(_lineNode);
            }
        }

        protected override void OnIsEnabledChanged()
        {
            base.OnIsEnabledChanged();

            if (IsEnabled)
            {
                // Puts the preview line on the first snapper's ignore list, so the snapper does
                // not take it as a snap target while measuring.
                Snapper<Vector2> snapper = Observable.Observers.OfType<Snapper<Vector2>>().FirstOrDefault();
                if (snapper != null)
                    snapper.Settings.IgnoredNodes.Add(_lineNode);
            }
            else
            {
                // Disabling removes the line from the scene and from the ignore list.
                Observable.SceneManager.Root.Children.Remove(_lineNode);
                Snapper<Vector2> snapper = Observable.Observers.OfType<Snapper<Vector2>>().FirstOrDefault();
                if (snapper != null)
                    snapper.Settings.IgnoredNodes.Remove(_lineNode);
            }
        }
        #endregion

        #region ObservableWithStateMachine<Vector2> Implementation
        protected override string GetMessage(string state)
        {
            return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmFirstPoint");
        }

        protected override bool MoveStateForwardAfterPointConfirmed()
        {
            // Confirmed points never move the state forward; clicks are handled only in
            // OnSceneEditorLeftMouseDown.
            return false;
        }

        public override bool OnCanFinish()
        {
            // The command can never be finished; it ends only through IsEnabled.
            return false;
        }
        #endregion
    }
}
