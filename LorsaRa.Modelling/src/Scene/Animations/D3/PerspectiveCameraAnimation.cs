/*
 * Interpolates a perspective 3D camera toward a second camera's transformation, field of view,
 * near-plane distance and far-plane distance over one duration. The constructor reads start and
 * end values from both cameras once and builds one matrix animation and three number animations,
 * all with the same duration. Each Step advances all four by the same delta and then applies their
 * current values to the animated camera in one Set call. The animation is done only when every
 * part is done.
 */
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes.D3;

namespace LorsaRa.Modelling.Scene.Animations.D3
{
  /// <summary>
  /// Animation of a <see cref="PerspectiveCameraNode"/>.
  /// </summary>
  public class PerspectiveCameraAnimation : IObjectAnimation
  {
    private PerspectiveCameraNode _animatedCamera;
    private PerspectiveCameraNode _targetCamera;
    private DoubleAnimation _fieldOfViewAnimation;
    private DoubleAnimation _nearPlaneDistanceAnimation;
    private DoubleAnimation _farPlaneDistanceAnimation;
    private MatrixD3Animation _transformationAnimation;

    /// <inheritdoc />
    public PerspectiveCameraAnimation(
      PerspectiveCameraNode animatedCamera, 
      PerspectiveCameraNode targetCamera, 
      double duration)
    {
      ValidationHelper.ValidateNonNullArgument(animatedCamera, nameof(animatedCamera));
      ValidationHelper.ValidateNonNullArgument(targetCamera, nameof(targetCamera));
      // Duration must be greater than zero, and a zero or negative value fails validation before
      // any field is assigned.
      ValidationHelper.ValidateArgument(duration, 0, ComparisonOperators.GreaterThan, nameof(duration));
      
      _animatedCamera = animatedCamera;
      _targetCamera = targetCamera;

      // Identity is the fallback given to AsOrValue for both transformations, so each camera
      // supplies a matrix end point.
      var orig = _animatedCamera.Transformation.AsOrValue(MatrixD3.Identity);
      var targ = _targetCamera.Transformation.AsOrValue(MatrixD3.Identity);

      _transformationAnimation = new MatrixD3Animation(orig, targ, duration);
      _fieldOfViewAnimation = new DoubleAnimation(
        _animatedCamera.FieldOfView,
        _targetCamera.FieldOfView,
        duration);
      _nearPlaneDistanceAnimation = new DoubleAnimation(
        animatedCamera.NearPlaneDistance,
        targetCamera.NearPlaneDistance,
        duration);
      _farPlaneDistanceAnimation = new DoubleAnimation(animatedCamera.FarPlaneDistance, targetCamera.FarPlaneDistance, duration);
    }

    /// <summary>
    /// Camera modified by the animation.
    /// </summary>
    public PerspectiveCameraNode AnimatedCamera
    {
      get { return _animatedCamera; }
    }

    /// <summary>
    /// Camera containing the target values of the animation.
    /// </summary>
    public PerspectiveCameraNode TargetCamera
    {
      get { return _targetCamera; }
    }

    /// <inheritdoc />
    public bool IsDone
    {
      get
      {
        return _transformationAnimation.IsDone
          && _fieldOfViewAnimation.IsDone
          && _nearPlaneDistanceAnimation.IsDone
          && _farPlaneDistanceAnimation.IsDone;
      }
    }

    /// <summary>
    /// The target <see cref="PerspectiveCameraNode"/>.
    /// </summary>
    public object AnimatedObject
    {
      get { return _animatedCamera; }
    }

    /// <inheritdoc />
    public void Step(double timeDelta)
    {
      // All four parts advance by the same delta before Set is called, so field of view, plane
      // distances and transformation all describe one moment.
      _transformationAnimation.Step(timeDelta);
      _fieldOfViewAnimation.Step(timeDelta);
      _nearPlaneDistanceAnimation.Step(timeDelta);
      _farPlaneDistanceAnimation.Step(timeDelta);
      // The argument order is field of view, near distance, far distance, then transformation, and
      // it must match what Set expects.
      _animatedCamera.Set(
        _fieldOfViewAnimation.CurrentValue,
        _nearPlaneDistanceAnimation.CurrentValue,
        _farPlaneDistanceAnimation.CurrentValue,
        _transformationAnimation.CurrentValue);
    }

    /// <inheritdoc />
    public bool IsAnimatingTheSameObject(IObjectAnimation other)
    {
      if (other is PerspectiveCameraAnimation == false)
        return false;
      // Two animations match only when both are perspective camera animations and their animated
      // cameras compare equal with ==.
      return (other as PerspectiveCameraAnimation)._animatedCamera == _animatedCamera;
    }
  }
}
