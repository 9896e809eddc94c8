/*
 * Interpolates an orthographic 3D camera toward a second camera's transformation, width,
 * near-plane distance and far-plane distance over one duration. The constructor reads start and
 * end values from both cameras once and builds one matrix animation and three number animations,
 * all with the same duration. Each Step advances all four by the same delta and then pushes their
 * current values to the animated camera in a single Set call. The animation is done only when all
 * four parts are.
 */
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes.D3;

namespace LorsaRa.Modelling.Scene.Animations.D3
{
  /// <summary>
  /// Animation interpolating the camera parameters between two the given snapshots.
  /// </summary>
  public class OrthographicCameraAnimation : IObjectAnimation
  {
    private OrthographicCameraNode _animatedCamera;
    private OrthographicCameraNode _targetCamera;
    private DoubleAnimation _widthAnimation;
    private DoubleAnimation _nearPlaneDistanceAnimation;
    private DoubleAnimation _farPlaneDistanceAnimation;
    private MatrixD3Animation _transformationAnimation;

    /// <inheritdoc />
    public OrthographicCameraAnimation(
      OrthographicCameraNode animatedCamera, 
      OrthographicCameraNode targetCamera, 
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
      _widthAnimation = new DoubleAnimation(_animatedCamera.Width, _targetCamera.Width, duration);
      _nearPlaneDistanceAnimation = new DoubleAnimation(
        animatedCamera.NearPlaneDistance,
        targetCamera.NearPlaneDistance,
        duration);
      _farPlaneDistanceAnimation = new DoubleAnimation(animatedCamera.FarPlaneDistance, targetCamera.FarPlaneDistance, duration);
    }

    /// <summary>
    /// Camera modified by the animation.
    /// </summary>
    public OrthographicCameraNode AnimatedCamera
    {
      get { return _animatedCamera; }
    }

    /// <summary>
    /// Camera containing the target values of the animation.
    /// </summary>
    public OrthographicCameraNode TargetCamera
    {
      get { return _targetCamera; }
    }

    /// <inheritdoc />
    public bool IsDone
    {
      get
      {
        return _transformationAnimation.IsDone
          && _widthAnimation.IsDone
          && _nearPlaneDistanceAnimation.IsDone
          && _farPlaneDistanceAnimation.IsDone;
      }
    }

    /// <summary>
    /// The target <see cref="OrthographicCameraNode"/>.
    /// </summary>
    public object AnimatedObject
    {
      get { return _animatedCamera; }
    }

    /// <inheritdoc />
    public void Step(double timeDelta)
    {
      _transformationAnimation.Step(timeDelta);
      _widthAnimation.Step(timeDelta);
      _nearPlaneDistanceAnimation.Step(timeDelta);
      _farPlaneDistanceAnimation.Step(timeDelta);
      // Set receives width, near distance, far distance and transformation together, in that
      // argument order, so the camera is updated from values that all belong to the same elapsed
      // time.
      _animatedCamera.Set(
        _widthAnimation.CurrentValue,
        _nearPlaneDistanceAnimation.CurrentValue,
        _farPlaneDistanceAnimation.CurrentValue,
        _transformationAnimation.CurrentValue);
    }

    /// <inheritdoc />
    public bool IsAnimatingTheSameObject(IObjectAnimation other)
    {
      if (other is OrthographicCameraAnimation == false)
        return false;
      // Two animations match only when both are orthographic camera animations and their animated
      // cameras compare equal with ==.
      return (other as OrthographicCameraAnimation)._animatedCamera == _animatedCamera;
    }
  }
}
