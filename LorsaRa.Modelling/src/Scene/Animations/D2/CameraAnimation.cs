/*
 * Moves a 2D camera toward the pose and width of a second camera over a fixed duration. The
 * constructor reads start and end values from both cameras once and builds one matrix animation
 * and one number animation. Each Step advances both by the same time delta and then writes their
 * current values back onto the animated camera. The animation counts as finished only when both
 * parts report done.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Common;
using LorsaRa.Modelling.Scene.Nodes.D2;

namespace LorsaRa.Modelling.Scene.Animations.D2
{
  /// <summary>
  /// Animation of a <see cref="CameraNode"/>.
  /// </summary>
  public class CameraAnimation : IObjectAnimation
  {
    private CameraNode _animatedCamera;
    private CameraNode _targetCamera;
    private DoubleAnimation _widthAnimation;
    private MatrixD2Animation _transformationAnimation;

    /// <inheritdoc />
    public CameraAnimation(CameraNode animatedCamera, CameraNode targetCamera, double duration)
    {
      ValidationHelper.ValidateNonNullArgument(animatedCamera, nameof(animatedCamera));
      ValidationHelper.ValidateNonNullArgument(targetCamera, nameof(targetCamera));
      ValidationHelper.ValidateArgument(duration, 0, ComparisonOperators.GreaterThan, nameof(duration));
      
      _animatedCamera = animatedCamera;
      _targetCamera = targetCamera;

      // Identity is the fallback given to AsOrValue for both cameras' transformations, so the
      // matrix interpolation always gets two concrete end points.
      var orig = _animatedCamera.Transformation.AsOrValue(MatrixD2.Identity);
      var targ = _targetCamera.Transformation.AsOrValue(MatrixD2.Identity);

      _transformationAnimation = new MatrixD2Animation(orig, targ, duration);
      _widthAnimation = new DoubleAnimation(_animatedCamera.Width, _targetCamera.Width, duration);
    }

    /// <summary>
    /// Camera modified by the animation.
    /// </summary>
    public CameraNode AnimatedCamera
    {
      get { return _animatedCamera; }
    }

    /// <summary>
    /// Camera containing the target values of the animation.
    /// </summary>
    public CameraNode TargetCamera
    {
      get { return _targetCamera; }
    }

    /// <inheritdoc />
    public bool IsDone
    {
      get
      {
        return _transformationAnimation.IsDone
          && _widthAnimation.IsDone;
      }
    }

    /// <summary>
    /// The target <see cref="CameraNode"/>.
    /// </summary>
    public object AnimatedObject
    {
      get { return _animatedCamera; }
    }

    /// <inheritdoc />
    public void Step(double timeDelta)
    {
      // Both parts are stepped before anything is written, so the camera receives a transformation
      // and a width for the same elapsed time.
      _transformationAnimation.Step(timeDelta);
      _widthAnimation.Step(timeDelta);
      _animatedCamera.Transformation = _transformationAnimation.CurrentValue;
      _animatedCamera.Width = _widthAnimation.CurrentValue;
    }

    /// <inheritdoc />
    public bool IsAnimatingTheSameObject(IObjectAnimation other)
    {
      // Only another CameraAnimation can match, and it matches when its animated camera compares
      // equal with == to this one's.
      if (other is CameraAnimation == false)
        return false;
      return (other as CameraAnimation)._animatedCamera == _animatedCamera;
    }
  }
}
