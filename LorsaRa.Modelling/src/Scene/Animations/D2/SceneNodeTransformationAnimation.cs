/*
 * Animates the transformation of one 2D scene node from its value at construction to a given
 * target matrix. A single matrix animation does the interpolation. Step advances it and assigns
 * its current value to the node, and IsDone reflects that matrix animation. The target is also
 * kept in a field so callers can read it back through Transformation.
 */
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.Animations.D2
{
  /// <summary>
  /// Interpolates the transformation of the <see cref="SceneNode"/> between two matrices.
  /// </summary>
  public class SceneNodeTransformationAnimation : IObjectAnimation
  {
    private ISceneNode<Vector2> _animatedNode;
    private MatrixD2Animation _transformationAnimation;
    private MatrixD2 _transformation;

    /// <inheritdoc />
    public SceneNodeTransformationAnimation(ISceneNode<Vector2> animatedNode, MatrixD2 transformation, double duration)
    {
      ValidationHelper.ValidateNonNullArgument(animatedNode, nameof(animatedNode));
      ValidationHelper.ValidateArgument(duration, 0, ComparisonOperators.GreaterThan, nameof(duration));
      
      _animatedNode = animatedNode;
      _transformation = transformation;
      // The start point is read only here, with identity as the fallback given to AsOrValue, so
      // changes to the node before the first Step do not move it.
      var orig = _animatedNode.Transformation.AsOrValue(MatrixD2.Identity);
      _transformationAnimation = new MatrixD2Animation(orig, transformation, duration);
    }

    /// <summary>
    /// A <see cref="SceneNode"/> modified by the animation.
    /// </summary>
    public ISceneNode<Vector2> AnimatedNode
    {
      get { return _animatedNode; }
    }

    /// <inheritdoc />
    public bool IsDone
    {
      get { return _transformationAnimation.IsDone; }
    }

    /// <summary>
    /// <see cref="MatrixD2"/> target value of the animation.
    /// </summary>
    public MatrixD2 Transformation
    {
      get { return _transformation; }
    }

    /// <inheritdoc />
    public object AnimatedObject
    {
      get { return _animatedNode; }
    }

    /// <summary>
    /// <see cref="MatrixD2Animation"/> of this animation.
    /// </summary>
    public MatrixD2Animation TransformationAnimation
    {
      get { return _transformationAnimation; }
    }

    /// <inheritdoc />
    public void Step(double timeDelta)
    {
      _transformationAnimation.Step(timeDelta);
      // The node's transformation is overwritten on every step, so any edit made to it elsewhere
      // between steps is replaced by the interpolated value.
      _animatedNode.Transformation = _transformationAnimation.CurrentValue;
    }

    /// <inheritdoc />
    public bool IsAnimatingTheSameObject(IObjectAnimation other)
    {
      if (other is SceneNodeTransformationAnimation == false)
        return false;
      return (other as SceneNodeTransformationAnimation)._animatedNode == _animatedNode;
    }
  }
}
