/*
 * Turns mouse, wheel and key input from a scene viewer host into view transform steps, and leaves
 * the actual math to derived classes through abstract Translate, Rotate, Scale, DoScale and
 * DoRotation. DoSubscribe wires the host's events to the handlers. A right or middle button press
 * picks Rotation or Translation as ActiveMode, and any button release clears it to None. Each
 * cursor move then reaches Update, which applies the active mode and stores the cursor as
 * PreviousPosition, so the next move works from that point. Keys and the wheel go through
 * StepUpdate, which applies fixed step sizes instead of cursor deltas.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using LorsaRa.Common;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Scene
{
  #region Trackball

  public abstract class Trackball<V> : ObserverBase<V>
                                where V : struct, IVector<V, double>
  {
    #region Fields

    private Vector2 _previousPosition;
    private TrackballEventTypes _eventType;
    private V _center;
    private double _translationStepSize;
    private double _scaleStepSize;
    private double _rotationStepSize;
    private bool _isStepUpdate;
    private bool _useStepSize;
    /// <summary>
    /// The same list is returned by AllowedModes, so removing a mode from it makes the ActiveMode
    /// setter reject that mode from then on.
    /// </summary>
    private List<TrackballModes> _allowedModes;

    #endregion // Fields

    #region Constructors

    public Trackball()
      : base()
    {
      _allowedModes = new List<TrackballModes>(3);
      _allowedModes.Add(TrackballModes.Scaling);
      _allowedModes.Add(TrackballModes.Translation);
      _allowedModes.Add(TrackballModes.Rotation);
      // The step sizes are set through their properties, so each default also passes the
      // greater-than-zero check.
      this.ActiveMode = TrackballModes.None;
      this.EventType = TrackballEventTypes.All;
      this.TranslationStepSize = 1;
      this.RotationStepSize = 45;
      this.ScaleStepSize = 0.005;
      this.UseStepSize = true;
    }

    #endregion // Constructors

    #region Events

    public event EventHandler TransformChanged;

    #endregion // Events

    #region Properties

    /// <summary>
    /// Each handler tests one flag with a bitwise AND, so several input kinds can be combined in
    /// one value.
    /// </summary>
    public TrackballEventTypes EventType
    {
      get { return _eventType; }
      set { _eventType = value; }
    }
    /// <summary>
    ///   Gets or sets the active mode.
    /// </summary>
    public TrackballModes ActiveMode
    {
      get
      {
        return _activeMode;
      }
      protected set
      {
        // A mode that is not allowed is silently ignored and the old mode stays, which is why
        // OnMouseWheel reads the mode back after setting it.
        if (value == TrackballModes.None ||
            _allowedModes.Contains(value))
        {
          _activeMode = value;
        }
      }
    }

    /// <summary>
    ///   Gets the allowed modes.
    /// </summary>
    public IList<TrackballModes> AllowedModes
    {
      get
      {
        return _allowedModes;
      }
    }

    /// <summary>
    ///   Gets or sets the center
    /// </summary>
    public V Center
    {
      get
      {
        return _center;
      }
      set
      {
        _center = value;
      }
    }

    /// <summary>
    ///   Gets or sets the previous position.
    /// </summary>
    public Vector2 PreviousPosition
    {
      get
      {
        return _previousPosition;
      }
      set
      {
        // Equal values return early, so SetPreviousPosition overrides only run on real changes.
        if (this.PreviousPosition == value)
        {
          return;
        }
        SetPreviousPosition(value);
      }
    }

    /// <summary>
    ///   Gets or sets the translation step size.
    /// </summary>
    public double TranslationStepSize
    {
      get
      {
        return _translationStepSize;
      }
      set
      {
        // The value must be strictly greater than zero. The same rule applies to the rotation and
        // scale step sizes below.
        ValidationHelper.ValidateArgument(value, 0, ComparisonOperators.GreaterThan, "TranslationStepSize");
        _translationStepSize = value;
      }
    }

    /// <summary>
    ///   Gets or sets the rotation step size.
    /// </summary>
    public double RotationStepSize
    {
      get
      {
        return _rotationStepSize;
      }
      set
      {
        ValidationHelper.ValidateArgument(value, 0, ComparisonOperators.GreaterThan, "RotationStepSize");
        _rotationStepSize = value;
      }
    }

    /// <summary>
    ///   Gets or sets the scale step size.
    /// </summary>
    public double ScaleStepSize
    {
      get
      {
        return _scaleStepSize;
      }
      set
      {
        ValidationHelper.ValidateArgument(value, 0, ComparisonOperators.GreaterThan, "ScaleStepSize");
        _scaleStepSize = value;
      }
    }
    /// <summary>
    ///   Enables step size.
    /// </summary>
    public bool UseStepSize
    {
      get
      {
        return _useStepSize;
      }
      set
      {
        _useStepSize = value;
      }
    }

    /// <summary>
    ///   Name of the command.
    /// </summary>
    public override string Name
    {
      get
      {
        return "Trackball";
      }
    }

    public void StepZoom(bool zoomIn)
    {
      // The finally block restores the caller's mode even if a derived DoScale throws. The mode is
      // also restored when Scaling is not allowed, because the setter then left it unchanged.
      TrackballModes prevMode = this.ActiveMode;
      try
      {
        this.ActiveMode = TrackballModes.Scaling;
        var axis = zoomIn ? true : false;
        StepUpdate(1, axis);
      }
      finally
      {
        this.ActiveMode = prevMode;
      }
    }

    #endregion // Properties

    /// <summary>
    ///   Handles the key down action.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected virtual void OnKeyDown(object sender, ValueEventArgs<MVVMKey> e)
    {
      // Keys only act while a mode is active, which normally means while a mouse button holds
      // Rotation or Translation. For example, Up while translating gives StepUpdate(-1, true) and
      // moves X2 by -1 × TranslationStepSize.
      if (this.ActiveMode != TrackballModes.None &&
          (EventType & TrackballEventTypes.KeyDown) > 0)
      {
        switch (e.Value)
        {
        case MVVMKey.Up:
          StepUpdate(-1, true);
          break;
        case MVVMKey.Down:
          StepUpdate(1, true);
          break;
        case MVVMKey.Left:
          StepUpdate(-1, false);
          break;
        case MVVMKey.Right:
          StepUpdate(1, false);
          break;
        case MVVMKey.PageUp:
          StepUpdate(2, true);
          break;
        case MVVMKey.PageDown:
          StepUpdate(2, false);
          break;
        case MVVMKey.Add:
          StepUpdate(1, true);
          break;
        case MVVMKey.Subtract:
          StepUpdate(1, false);
          break;
        }
      }
    }

    /// <summary>
    ///   Handles the mouse wheel changes.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected virtual void OnMouseWheel(object sender, ValueEventArgs<int> e)
    {
      if ((EventType & TrackballEventTypes.MouseWheel) > 0)
      {
        var prevMode = this.ActiveMode;
        this.ActiveMode = TrackballModes.Scaling;
        // The mode is read back because the setter ignores Scaling when that mode has been removed
        // from AllowedModes, and in that case the wheel does nothing.
        if (this.ActiveMode == TrackballModes.Scaling)
        {
          // Center and PreviousPosition are taken from the cursor first, so the scale is centred
          // on the cursor position.
          Center = Observable.CursorPositionInWorld;
          PreviousPosition = Observable.CursorPositionOnViewportWithoutSnap;
          var axis = e.Value > 0 ? true : false;
          // The sign picks the direction and the magnitude is the step count. For example, a value
          // of -120 gives StepUpdate(120, false), which scales by 1 / (1 + 0.6) = 0.625 with the
          // default ScaleStepSize of 0.005.
          StepUpdate(System.Math.Abs(e.Value), axis);
          this.ActiveMode = prevMode;
        }
      }
    }

    /// <summary>
    ///   Handles mouse moves events.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void OnObservablePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if ((EventType & TrackballEventTypes.MouseMove) > 0 &&
        LorsaRa.Common.Events.Helper.SinglePropertyName(e) == "CursorPositionOnViewportWithoutSnap")
      {
        // Only changes to this single property drive Update, so other property notifications from
        // the host are ignored.
        Update(this.Observable.CursorPositionOnViewportWithoutSnap);
      }
    }

    protected void OnMouseButtonUp(object sender, EventArgs e)
    {
      // The left, right and middle button releases all end up here and end any drag mode.
      this.ActiveMode = TrackballModes.None;
    }

    protected virtual void OnMouseLeftButtonDown(object sender, EventArgs e)
    {
    }

    protected void OnMouseRightButtonDown(object sender, EventArgs e)
    {
      ActiveMode = TrackballModes.Rotation;
      // The start point is stored at press time, so the first Rotate call measures from where the
      // press happened.
      PreviousPosition = Observable.CursorPositionOnViewportWithoutSnap;
    }

    protected void OnMouseMiddleButtonDown(object sender, EventArgs e)
    {
      ActiveMode = TrackballModes.Translation;
    }


    #region Template methods

    protected bool IsStepUpdate
    {
      get
      {
        return _isStepUpdate;
      }
      set
      {
        _isStepUpdate = value;
      }
    }

    /// <summary>
    /// The position is stored even when ActiveMode is None, so a drag that starts later does not
    /// jump from an old cursor position.
    /// </summary>
    protected virtual void Update(Vector2 currentPosition)
    {
      switch (ActiveMode)
      {
      case TrackballModes.Rotation:
        Rotate(currentPosition);
        break;
      case TrackballModes.Translation:
        Translate(currentPosition);
        break;
      case TrackballModes.Scaling:
        Scale(currentPosition);
        break;
      }
      this.PreviousPosition = currentPosition;
    }

    protected abstract void Translate(Vector2 currentPosition);

    protected abstract void Rotate(Vector2 currentPosition);

    protected abstract void Scale(Vector2 currentPosition);

    /// <summary>
    /// IsStepUpdate stays true only while the mode call runs, so derived Translate, DoScale or
    /// DoRotation code can tell a step from a cursor drag.
    /// </summary>
    protected virtual void StepUpdate(double step, bool axis)
    {
      // For translation, the copy is shifted by whole steps and passed on as if the cursor had
      // moved there. Storing it at the end makes repeated key presses add up.
      Vector2 tempPosition = PreviousPosition;
      IsStepUpdate = true;
      TrackballModes mode = this.ActiveMode;
      switch (mode)
      {
      case TrackballModes.Rotation:
        // With the default step size of 45, PageUp gives DoRotation(90) and Left gives
        // DoRotation(-45).
        DoRotation(RotationStepSize * step);
        break;
      case TrackballModes.Translation:
        if (axis)
        {
          tempPosition.X2 += TranslationStepSize * step;
        }
        else
        {
          tempPosition.X1 += TranslationStepSize * step;
        }
        Translate(tempPosition);
        break;
      case TrackballModes.Scaling:
        var stepSize = ScaleStepSize * step;
        //Slower scale factor.
        if (NavigationService.Current.IsKeyDown(MVVMKey.Ctrl))
        {
          // Holding Ctrl makes each step a third as large, for example 0.005 becomes about 0.00167
          // per step.
          stepSize /= 3;
        }

        if (axis)
        {
          DoScale((1 + stepSize));
        }
        else
        {
          // Scaling down uses the reciprocal of the scale-up factor, so one step in each direction
          // returns to the original scale: 1.005 × (1 / 1.005) = 1.
          DoScale(1 / (1 + stepSize));
        }
        break;
      }
      IsStepUpdate = false;
      PreviousPosition = tempPosition;
    }

    protected abstract void DoScale(double scale);

    protected virtual void SetPreviousPosition(Vector2 value)
    {
      _previousPosition = value;
    }

    protected abstract void DoRotation(double p);

    /// <summary>
    /// Derived classes call this after changing the transform so that TransformChanged subscribers
    /// hear about it.
    /// </summary>
    protected void CallProcessTransform()
    {
      if (TransformChanged != null)
      {
        TransformChanged(this, EventArgs.Empty);
      }
    }

    #endregion

    private TrackballModes _activeMode = TrackballModes.None;

    /// <summary>
    /// Every handler added here is removed in DoUnsubscribe below. Any new subscription needs its
    /// counterpart there.
    /// </summary>
    protected override void DoSubscribe(ISceneViewerHost<V> observable)
    {
      observable.SceneViewerMouseWheel += OnMouseWheel;
      observable.SceneViewerKeyDown += OnKeyDown;
      observable.PropertyChanged += OnObservablePropertyChanged;
      observable.SceneViewerMouseLeftButtonUp += OnMouseButtonUp;
      observable.SceneViewerMouseLeftButtonDown += OnMouseLeftButtonDown;
      observable.SceneViewerMouseRightButtonUp += OnMouseButtonUp;
      observable.SceneViewerMouseRightButtonDown += OnMouseRightButtonDown;
      observable.SceneViewerMouseMiddleButtonUp += OnMouseButtonUp;
      observable.SceneViewerMouseMiddleButtonDown += OnMouseMiddleButtonDown;
    }


    protected override void DoUnsubscribe(ISceneViewerHost<V> observable)
    {
      observable.SceneViewerMouseWheel -= OnMouseWheel;
      observable.SceneViewerKeyDown -= OnKeyDown;
      observable.PropertyChanged -= OnObservablePropertyChanged;
      observable.SceneViewerMouseLeftButtonUp -= OnMouseButtonUp;
      observable.SceneViewerMouseLeftButtonDown -= OnMouseLeftButtonDown;
      observable.SceneViewerMouseRightButtonUp -= OnMouseButtonUp;
      observable.SceneViewerMouseRightButtonDown -= OnMouseRightButtonDown;
      observable.SceneViewerMouseMiddleButtonUp -= OnMouseButtonUp;
      observable.SceneViewerMouseMiddleButtonDown -= OnMouseMiddleButtonDown;
    }

  }

  #endregion // Trackball
}
