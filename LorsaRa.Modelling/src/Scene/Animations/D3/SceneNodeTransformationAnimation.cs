using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.Animations.D3
{
  /// <summary>
  /// Interpolates the transformation of the <see cref="SceneNode"/> between two matrices.
  /// </summary>
  public class SceneNodeTransformationAnimation : IObjectAnimation
  {
    private ISceneNode<Vector3> _animatedNode;
    private MatrixD3Animation _transformationAnimation;

    /// <inheritdoc />
    public SceneNodeTransformationAnimation(ISceneNode<Vector3> animatedNode, MatrixD3 targetValue, double duration)
    {
      ValidationHelper.ValidateNonNullArgument(animatedNode, nameof(animatedNode));
      ValidationHelper.ValidateArgument(duration, 0, ComparisonOperators.GreaterThan, nameof(duration));
      
      _animatedNode = animatedNode;

      // The start value is read from the node's transformation when the animation is created, so
      // later changes to the node before the first step are overwritten.
      _transformationAnimation = new MatrixD3Animation(_animatedNode.Transformation.ToMatrixD3(), targetValue, duration);
    }

    /// <summary>
    /// A <see cref="SceneNode"/> modified by the animation.
    /// </summary>
    public ISceneNode<Vector3> AnimatedNode
    {
      get { return _animatedNode; }
    }

    /// <inheritdoc />
    public bool IsDone
    {
      get { return _transformationAnimation.IsDone; }
    }

    /// <inheritdoc />
    public object AnimatedObject
    {
      get { return _animatedNode; }
    }

    /// <summary>
    /// <see cref="MatrixD3Animation"/> of this animation.
    /// </summary>
    public MatrixD3Animation TransformationAnimation
    {
      get { return _transformationAnimation; }
    }

    /// <summary>
    /// Resets the animation to its initial state with different matrix values.
    /// </summary>
    public void Reset(MatrixD3 originalValue, MatrixD3 targetValue)
    {
      // Only the matrix animation is reset; the animated node stays the same and is next written
      // on the following step.
      _transformationAnimation.Reset(originalValue, targetValue);
    }

    /// <inheritdoc />
    public void Step(double timeDelta)
    {
      _transformationAnimation.Step(timeDelta);
      // The node is overwritten with the interpolated matrix on every step, discarding any other
      // change made to it in between.
      _animatedNode.Transformation = _transformationAnimation.CurrentValue;
    }

    /// <inheritdoc />
    public bool IsAnimatingTheSameObject(IObjectAnimation other)
    {
      if (other is SceneNodeTransformationAnimation == false)
        return false;
      // Identity is the node reference, so two animations of one node count as the same regardless
      // of their targets.
      return (other as SceneNodeTransformationAnimation)._animatedNode == _animatedNode;
    }
  }
}
