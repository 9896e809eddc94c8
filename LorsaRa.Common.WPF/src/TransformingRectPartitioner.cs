namespace LorsaRa.Common.WPF
{
  #region Using Directives

  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Media;
  using System.Windows.Markup;

  #endregion

  /// <summary>
  /// Represents a <see cref="RectPartitioner"/> that converts between to differently transformed 
  /// coordinate systems.
  /// </summary>
  public class TransformingRectPartitioner : RectPartitioner
  {
    #region Fields

    private IRectPartitioner _partitioner;

    private Transform _transformation;
    private Transform _inverseTransformation;

    /// <summary>
    /// The matrices are kept so the transforms can be rebuilt lazily in the getters as
    /// MatrixTransforms.
    /// </summary>
    private Matrix? _transformationMatrix;
    private Matrix? _inverseTransformationMatrix;
    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="TransformingRectPartitioner"/> class.
    /// </summary>
    /// <param name="partitioner">The partitioner.</param>
    /// <exception cref="ArgumentNullException"><paramref name="partitioner"/> is null.</exception>
    public TransformingRectPartitioner(IRectPartitioner partitioner)
    {
      ValidationHelper.ValidateNonNullArgument(partitioner, "partitioner");

      _partitioner = partitioner;
    }
    #endregion

    #region Methods & Properties

    /// <summary>
    /// Gets the partitioner to use.
    /// </summary>
    /// <value>The partitioner.</value>
    [ConstructorArgument("partitioner")]
    public IRectPartitioner Partitioner
    {
      get { return _partitioner; }
    }

    /// <summary>
    /// Gets or sets the transformation defining the coordinate systems to two differently transform.
    /// </summary>
    /// <value>The transformation.</value>
    public Transform Transformation
    {
      get
      {
        if (null == _transformation && _transformationMatrix.HasValue)
        {
          _transformation = new MatrixTransform(_transformationMatrix.Value);
        }
        return _transformation;
      }
      set
      {  
        Transform inverse = null;
        if (null != value)
        {
          // Inverse is null for a transform that cannot be inverted, for example a scale of zero,
          // so such values are rejected.
          inverse = value.Inverse as Transform;
          if (null == inverse)
          {
            throw new System.ArgumentException("Transformation has no inverse.", "Transformation");
          }
        }
        // Fields are set only after the check, so a rejected value leaves the previous
        // transformation in place.
        _transformation = value;
        _transformationMatrix = (null != value) ? new Matrix?(value.Value) : null;
        _inverseTransformation = inverse;
        _inverseTransformationMatrix = (null != inverse) ? new Matrix?(inverse.Value) : null;
      }
    }
    
    /// <summary>
    /// Gets the inverse transformation.
    /// </summary>
    /// <value>The inverse transformation.</value>
    public Transform InverseTransformation
    {
      get 
      {
        if (null == _inverseTransformation && _inverseTransformationMatrix.HasValue)
        {
          _inverseTransformation = new MatrixTransform(_inverseTransformationMatrix.Value);
        }
        return _inverseTransformation;
      }
    }
    #endregion
    
    #region Partitioner members

    /// <summary>
    /// Does the partition.
    /// </summary>
    /// <param name="region">The region.</param>
    /// <returns>The partitioned regions.</returns>
    protected override IEnumerable<Rect> DoPartition(Rect region)
    {
      // The comparison is by reference, so a separate identity transform still takes the
      // transforming path, with the same result.
      bool hasTransformation = (null != this.Transformation && System.Windows.Media.Transform.Identity != this.Transformation);
      if (hasTransformation)
      {
        // The region is mapped into the inner coordinate system; with rotation, the bounds enclose
        // more than the region itself.
        region = this.InverseTransformation.TransformBounds(region);
      }

      IEnumerable<Rect> partition = this.Partitioner.Partition(region);
      if (null == partition)
      {
        // A null from the inner partitioner is passed on as it is.
        return null;
      }

      if (!hasTransformation)
      {
        return partition;
      }

      // The projection is lazy and reads Transformation when enumerated, so a later change to it
      // affects results not yet enumerated.
      return partition.Select(part => this.Transformation.TransformBounds(part));
    }
    #endregion
  }
}
