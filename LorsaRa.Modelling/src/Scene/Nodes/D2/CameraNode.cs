using System;
using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;

namespace LorsaRa.Modelling.Scene.Nodes.D2
{
  /// <summary>
  /// Node with camera and its transformations
  /// </summary>
  public class CameraNode : CameraNode<Vector2>
  {
    /// <summary>
    /// Used only by the activator; width stays zero until FillProperties reads it from XML.
    /// </summary>
    private CameraNode()
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="width">view width</param>
    public CameraNode(double width)
    {
      // Zero is rejected as well, so width is always strictly positive after construction.
      if (width <= 0)
        throw new InvalidOperationException("Camera width has to be non negative value.");

      _width = width;

      UpdateViewMatrix();
    }

    public class Activator : CameraNode<Vector2>.Activator
    {
      public override object CreateObject(IDeserializationData data)
      {
        return new CameraNode();
      }

      /// <summary>
      /// Fill object with properties from XML
      /// </summary>
      /// <param name="data"></param>
      /// <param name="item"></param>
      public override void FillProperties(IDeserializationData data, object item)
      {
        (item as CameraNode)._width = data.GetPropertyValue("Width", 0d);

        base.FillProperties(data, item);
      }
    }

    private double _width;

    /// <summary>
    /// Width
    /// </summary>
    public double Width
    {
      get => _width;
      set
      {
        // Setting the same width returns early, so no Width or Projection change is raised.
        if (value == _width)
          return;

        if (value <= 0)
          throw new InvalidOperationException("Camera width has to be non negative value.");

        // Projection depends on Width, so listeners are told that it changed too.
        SetValue(nameof(Width), value, ref _width, false);
        OnPropertyChanged(nameof(Projection), null, null);
      }
    }

    /// <summary>
    /// Zoom
    /// </summary>
    /// <param name="bounding">Bounding box to zoom to</param>
    /// <param name="padding">Padding around bounding box</param>
    /// <param name="mode">Mode... select view direction</param>
    /// <param name="aspectRatio">Aspect ratio of viewport</param>
    public override void Zoom(IBoundingBox<Vector2> bounding, Vector2 padding, SizeModes3D mode, double aspectRatio)
    {
      if (bounding == null)
        return;

      var corners = bounding.Corners;
      // Corners are moved into view space first, so the box is fitted along the camera's own axes.
      View?.TransformPoints(corners);

      var origin = Vector2.Zero;
      var halfSize = Vector2.Zero;
      Math.LinearAlgebra.Geometry.D2.BoundingBox.FromPoints(corners, ref origin, ref halfSize);

      if (!padding.IsZero)
      {
        // Padding is relative to the half size: padding (0.1, 0.1) on half size (5, 2) gives (5.5,
        // 2.2).
        var paddingInc = halfSize;
        paddingInc.Product(padding);
        halfSize += paddingInc;
      }

      Vector2 k;

      k = Vector2.Zero;

      if (TypeHelper.IsSetAny(mode, SizeModes3D.Width, SizeModes3D.Height))
      {
        double width;

        // With both flags set, the tighter side is chosen: half size (4, 1) at aspect 2 gives
        // ratio 4 >= 2, so width is 8; half size (1, 1) gives width 1 * 2 * 2 = 4.
        if (TypeHelper.IsSet(mode, SizeModes3D.Width | SizeModes3D.Height) ? halfSize.X1 / halfSize.X2 >= aspectRatio : TypeHelper.IsSet(mode, SizeModes3D.Width))
        {
          width = halfSize.X1 * 2;
        }
        else
        {
          width = halfSize.X2 * aspectRatio * 2;
        }

        // A flat or empty box gives zero width, which the setter would reject, so Width is left
        // unchanged.
        if (width > 0)
          Width = width;

        k = origin;

        // The view-space centre is turned back into a world vector before the camera is shifted
        // onto it.
        GlobalTransformation?.TransformVector(ref k);

        Transform(MatrixD2.Translation(k));
      }
    }

    /// <summary>
    /// Get viewport size
    /// </summary>
    /// <param name="aspectRatio"></param>
    /// <returns>Viewport size</returns>
    public override Size2 GetViewportSize(double aspectRatio)
    {
      // Height follows from width: width 10 at aspect 2 gives 10 x 5.
      return new Size2(Width, Width / aspectRatio);
    }

    /// <summary>
    /// Projection (not the same as view)
    /// </summary>
    /// <param name="aspectRatio">Aspect ratio of viewport</param>
    /// <returns>Projection transformation</returns>
    public override ITransformation<Vector2, double> Projection(double aspectRatio)
    {
      // what is width in pixels?
      double width = Width * Common.Helper.MeterToWPFPoint;
      double height = width / aspectRatio;

      // Scales the view to the range -1..1 on both axes, with no translation.
      return new MatrixD2(2 / width, 0, 0, 0, 2 / height, 0, 0, 0, 1);
    }

    #region ISerializable Members

    /// <summary>
    /// Serializes object to xml
    /// </summary>
    /// <param name="data"></param>
    public override void Serialize(ISerializationData data)
    {
      base.Serialize(data);

      data.AddValueType(_width, "Width");
    }

    #endregion

    protected override void UpdateViewMatrix()
    {
      if (GlobalTransformation != null)
      {
        ITransformation<Vector2, double> m;
        
        try
        {
          // Inverting a singular transformation throws; the view then becomes NaN instead of
          // failing.
          m = InverseGlobalTransformation;
        }
        catch
        {
          View = MatrixD2.NaN;
          return;
        }

        View = m;
      }
      else
      {
        View = MatrixD2.Identity;
      }
    }
  }
}
