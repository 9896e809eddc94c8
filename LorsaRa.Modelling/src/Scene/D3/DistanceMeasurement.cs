/*
 * Measures the distance between two clicked points in the observed scene viewer and shows it as
 * the status message. The first left click stores the start point. Cursor moves then drag the end
 * point, add the line node to the scene root and update the message. A second click either ends
 * the measurement or starts a new one. The start point being NaN serves as the "waiting for first
 * point" state that all handlers check.
 */
using LorsaRa.Common;
using LorsaRa.Common.Qualities;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LorsaRa.Modelling.Scene.D3;

public class DistanceMeasurement : ObserverBase<LorsaRa.Math.LinearAlgebra.Vector3>
{
    #region Declarations

    /// <summary>
    /// Line shown while measuring; it is added to and removed from the scene root as the start
    /// point is set or cleared.
    /// </summary>
    private GeometryNode<Line> _lineNode;
    private IQuality _displayQuality;
    private bool _autoRestart;
    private string _stringFormat;

    #endregion

    #region Construction

    public DistanceMeasurement()
    {
        // NaN endpoints mean no start point has been picked yet.
        _lineNode = new GeometryNode<Line>(new Line(Math.LinearAlgebra.Vector3.NaN, Math.LinearAlgebra.Vector3.NaN));
        _stringFormat = "F1";
        _displayQuality = LorsaRa.Common.Qualities.SI.Base.Meter;
        _autoRestart = true;
    }

    #endregion

    #region Properties

    public override string Name => Common.Properties.Resources.Distance;

    public string StringFormat
    {
        get => _stringFormat;
        // The inequality result is passed to SetValue with the new value and the backing field.
        set => base.SetValue(nameof(StringFormat), _stringFormat != value, value, ref _stringFormat);
    }

    public IQuality DisplayQuality
    {
        get => _displayQuality;
        set => base.SetValue(nameof(DisplayQuality), _displayQuality != value, value, ref _displayQuality);
    }

    public bool AutoRestart
    {
        get => _autoRestart;
        set => base.SetValue(nameof(AutoRestart), _autoRestart != value, value, ref _autoRestart);
    }
    #endregion

    #region Functions

    public double GetDistance() { return _lineNode.Geometry.Length; }

    /// <summary>
    /// Subscription order: click and property handlers first, then the prompt for the first point.
    /// </summary>
    protected override void DoSubscribe(ISceneViewerHost<Math.LinearAlgebra.Vector3> observable)
    {
        observable.SceneViewerMouseLeftButtonDown += OnObservableMouseLeftButtonDown;
        observable.PropertyChanged += OnObservablePropertyChanged;
        Message = Modelling.Properties.Resources.SceneNodeFactory_ConfirmFirstPoint;
    }

    protected override void DoUnsubscribe(ISceneViewerHost<Math.LinearAlgebra.Vector3> observable)
    {
        observable.PropertyChanged -= OnObservablePropertyChanged;
        observable.SceneViewerMouseLeftButtonDown -= OnObservableMouseLeftButtonDown;
        // Unsubscribing also takes the preview line out of the scene so no stale measurement stays
        // visible.
        observable.SceneManager.Root.Children.Remove(_lineNode);
        Message = null!;
    }

    protected override void OnIsEnabledChanged()
    {
        base.OnIsEnabledChanged();

        if (IsEnabled)
        {
            // Re-enabling clears the start point so a new measurement always begins from the first
            // click.
            _lineNode.Geometry.Start = Math.LinearAlgebra.Vector3.NaN;
            Message = Modelling.Properties.Resources.SceneNodeFactory_ConfirmFirstPoint;
        }
        else
            Message = null!;
    }

    private void OnObservableMouseLeftButtonDown(object? sender, EventArgs e)
    {
        // A NaN start marks the first click. Any later click ends the current measurement, whose
        // end point is the last cursor position.
        if (_lineNode.Geometry.Start.IsNaN())
            _lineNode.Geometry.Start = Observable.CursorPositionInWorld;
        else
        {
            // Without auto restart the tool disables itself. With it, the start is reset; the line
            // stays until the next cursor move, which takes the else branch below and removes it.
            if (!AutoRestart)
                IsEnabled = false;
            else
            {
                _lineNode.Geometry.Start = Math.LinearAlgebra.Vector3.NaN;
                Message = Modelling.Properties.Resources.SceneNodeFactory_ConfirmFirstPoint;
            }
        }
    }

    private void OnObservablePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Observable.CursorPositionInWorld))
        {
            if (!_lineNode.Geometry.Start.IsNaN())
            {
                _lineNode.Geometry.End = Observable.CursorPositionInWorld;
                var distance = GetDistance();
                // The line length is treated as meters and converted to DisplayQuality. For
                // example, 1.234 with format "F1" in meters gives "1.2" followed by the unit
                // shortcut.
                distance = Common.Qualities.Helper.Convert(distance, LorsaRa.Common.Qualities.SI.Base.Meter, DisplayQuality);
                Message = $"{distance.ToString(StringFormat)} {DisplayQuality.Shortcut}";

                // The Contains check keeps the node from being added twice on repeated cursor
                // moves.
                if (!Observable.SceneManager.Root.Children.Contains(_lineNode))
                    Observable.SceneManager.Root.Children.Add(_lineNode);
            }
            else
                Observable.SceneManager.Root.Children.Remove(_lineNode);
        }
    }

    #endregion
}
