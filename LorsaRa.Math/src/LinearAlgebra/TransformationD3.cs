using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Math.GeometricAlgebra;
using System;
using System.Xml;

namespace LorsaRa.Math.LinearAlgebra
{
  /// <summary>
  /// Describes a 3D transformation with typical parameters: offset, rotation angles and scale
  /// </summary>
  public struct TransformationD3 : ITransformation<Vector3, double>, ICloneable, IEquatable<TransformationD3>
  {
    /// <summary>
    /// Defines a TransformationD3 object with no angles, no offset and scale of 1.
    /// </summary>
    public static readonly TransformationD3 Identity =
      new TransformationD3()
      {
        _scale = Vector3.One
      };
    private Vector3 _offset;
    /// <summary>
    /// The default value of this struct has scale zero, not one. Use Identity for a transformation
    /// with no effect.
    /// </summary>
    private Vector3 _scale;
    private double _angleX1;
    private double _angleX2;
    private double _angleX3;
    //Cache of matrix
    private MatrixD3? _matrix;

    /// <summary>
    /// Initializes the struct using a matrix. The matrix is decomposed into parameters.
    /// </summary>
    public TransformationD3(MatrixD3 matrix)
    {
      // The matrix is split into rotation, scale and offset, and the rotation is stored as three
      // angles. Matrix later rebuilds from these values rather than reusing the input.
      matrix.Decompose(out Quaternion rotation, out _scale, out _offset);
      rotation.ToEulerAngels(out _angleX1, out _angleX2, out _angleX3);
      // A struct constructor must assign every field. Null makes the first Matrix call build from
      // the decomposed parameters.
      _matrix = null;
    }

    /// <summary>
    /// Casts a transformation into a matrix of the same transformation (explicit).
    /// </summary>
    public static explicit operator MatrixD3(TransformationD3 transformation) => transformation.Matrix;

    /// <summary>
    /// Gets or sets the offset of the transformation as <see cref="Vector3"/>.
    /// </summary>
    public Vector3 Offset
    {
      get => _offset; set
      {
        // Every setter clears the cache so the next Matrix call rebuilds from the new value.
        _offset = value;
        _matrix = null;
      }
    }
    /// <summary>
    /// Gets or sets the scale of the transformation as <see cref="Vector3"/>.
    /// </summary>
    public Vector3 Scale
    {
      get => _scale;
      set
      {
        _scale = value;
        _matrix = null;
      }
    }
    /// <summary>
    /// Gets or sets the Euler angle of the transformation around the X1 axis (roll) in radians.
    /// </summary>
    public double AngleX1
    {
      get => _angleX1; set
      {
        _angleX1 = value;
        _matrix = null;
      }
    }
    /// <summary>
    /// Gets or sets the Euler angle of the transformation around the X2 axis (pitch) in radians.
    /// </summary>
    public double AngleX2
    {
      get => _angleX2; set
      {
        _angleX2 = value;
        _matrix = null;
      }
    }
    /// <summary>
    /// Gets or sets the Euler angle of the transformation around the X3 axis (yaw) in radians.
    /// </summary>
    public double AngleX3
    {
      get => _angleX3; set
      {
        _angleX3 = value;
        _matrix = null;
      }
    }

    /// <summary>
    /// Calculates and returns a <see cref="MatrixD3"/> of the transformation. 
    /// Calculation order is: Rotation (Yaw, Roll, Pitch), Scale, Translation.
    /// </summary>
    public MatrixD3 Matrix
    {
      get
      {
        // Building is skipped while a matrix is cached. The cache lives in this struct copy, so a
        // getter called on a copy fills only that copy.
        if (!_matrix.HasValue)
        {
          var matrix = MatrixD3.Identity;
          // The order is yaw, then roll, then pitch, then scale. Changing it changes the matrix
          // for the same parameters.
          if (_angleX3 != 0)
          {
            matrix.Rotate(Vector3.E3, _angleX3); //Yaw
          }
          if (_angleX1 != 0)
          {
            matrix.Rotate(Vector3.E1, _angleX1); //Roll
          }
          if (_angleX2 != 0)
          {
            matrix.Rotate(Vector3.E2, _angleX2); //Pitch
          }
          if (_scale != Vector3.One)
          {
            matrix.Scale(_scale);
          }
          // The offset is assigned last and directly, so it is neither rotated nor scaled. With
          // zero angles and unit scale the result is MatrixD3.Identity with only the offset set.
          matrix.Offset = _offset;
          _matrix = matrix;
        }
        return _matrix.Value;
      }
    }
    /// <summary>
    /// Returns true if the transformation has no effect (no angle, no offset, scale of 1).
    /// </summary>
    public bool IsIdentity => _scale == Vector3.One && _offset == Vector3.Zero && _angleX1 == 0 && _angleX2 == 0 && _angleX3 == 0;

    /// <summary>
    /// Gets the inverse transformation (by matrix).
    /// </summary>
    ITransformation<Vector3, double> ITransformation<Vector3, double>.Inverse => Matrix.Inverse;

    /// <summary>
    /// Appends the specified transformation and returns a new <see cref="ITransformation{Vector3, double}"/>.
    /// </summary>
    public ITransformation<Vector3, double> Append(ITransformation<Vector3, double> transformation)
    {
      return Matrix.Append(transformation);
    }

    /// <summary>
    /// Prepends the specified transformation and returns a new <see cref="ITransformation{Vector3, double}"/>.
    /// </summary>
    public ITransformation<Vector3, double> Prepend(ITransformation<Vector3, double> transformation)
    {
      return Matrix.Prepend(transformation);
    }

    /// <summary>
    /// Transforms vector into specified target and returns true if successful.
    /// </summary>
    public bool TryTransformVector(ref Vector3 vector)
    {
      // Every transform call uses the cached matrix. The first call after a parameter change
      // rebuilds it.
      return Matrix.TryTransformVector(ref vector);
    }

    /// <summary>
    /// Transforms point into specified target and returns true if successful.
    /// </summary>
    public bool TryTransformPoint(ref Vector3 point)
    {
      return Matrix.TryTransformPoint(ref point);
    }

    /// <summary>
    /// Transforms vector.
    /// </summary>
    public Vector3 TransformVector(Vector3 vector)
    {
      return Matrix.TransformVector(vector);
    }

    /// <summary>
    /// Transforms Point.
    /// </summary>
    public Vector3 TransformPoint(Vector3 point)
    {
      return Matrix.TransformPoint(point);
    }

    /// <summary>
    /// Transforms a point in place.
    /// </summary>
    public void TransformPoint(ref Vector3 point)
    {
      Matrix.TransformPoint(ref point);
    }

    /// <summary>
    /// Transforms a vector in place.
    /// </summary>
    public void TransformVector(ref Vector3 vector)
    {
      Matrix.TransformVector(ref vector);
    }

    /// <summary>
    /// Transforms a line in place.
    /// </summary>
    public void TransformLine(ref Vector3 point, ref Vector3 vector)
    {
      Matrix.TransformLine(ref point, ref vector);
    }

    /// <summary>
    /// Clones the Transformation object.
    /// </summary>
    public object Clone()
    {
      // Boxing copies the struct, cache included, so changing the clone never changes this value.
      return this;
    }

    /// <summary>
    /// Adds bytes of transformation to buffer.
    /// </summary>
    public void AddBytes(System.Collections.Generic.List<Byte> buffer)
    {
      // These are the bytes of the matrix, not of the nine parameters. Parameters that build the
      // same matrix produce the same bytes.
      Matrix.AddBytes(buffer);
    }

    /// <summary>
    /// Adds bytes of transformation to buffer.
    /// </summary>
    public void AddBytes(Byte[] buffer)
    {
      Matrix.AddBytes(buffer);
    }


    /// <summary>
    /// Returns hashcode of offset.
    /// </summary>
    public override int GetHashCode()
    {
      // Only the offset is hashed. Values that are equal by exact comparison share their offset,
      // so their hashes agree.
      return _offset.GetHashCode();
    }
    /// <summary>
    /// Returns true if equals another object.
    /// </summary>
    public override bool Equals(object obj)
    {
      return obj is TransformationD3 transformation && Equals(transformation);
    }
    /// <summary>
    /// Returns true if identical.
    /// </summary>
    public bool Equals(TransformationD3 other)
    {
      // This uses double.Equals, so NaN matches NaN and 0.0 matches -0.0. The cached matrix is
      // ignored.
      return _offset.Equals(other.Offset) && _scale.Equals(other.Scale) &&
        _angleX1.Equals(other._angleX1) && _angleX2.Equals(other._angleX2) && _angleX3.Equals(other._angleX3);
    }
    /// <summary>
    /// Returns true if equals another transformation with given tolerance.
    /// </summary>
    public bool Equals(TransformationD3 other, double tolerance)
    {
      // This is true only when all nine components, offset, scale and angles, pass the Equal check
      // with the same tolerance.
      if (_offset.X1.Equal(other.Offset.X1, tolerance))
      {
        if (_offset.X2.Equal(other.Offset.X2, tolerance))
        {
          if (_offset.X3.Equal(other.Offset.X3, tolerance))
          {
            if (_scale.X1.Equal(other.Scale.X1, tolerance))
            {
              if (_scale.X2.Equal(other.Scale.X2, tolerance))
              {
                if (_scale.X3.Equal(other.Scale.X3, tolerance) && _angleX1.Equal(other._angleX1, tolerance) &&
                  _angleX2.Equal(other._angleX2, tolerance) && _angleX3.Equal(other._angleX3, tolerance))
                {
                  return true;
                }
              }
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Transforms a list of points.
    /// </summary>
    public void TransformPoints(System.Collections.Generic.IList<Vector3> points)
    {
      Matrix.TransformPoints(points);
    }


    /// <summary>
    /// Class to serialize the transformation as XML.
    /// </summary>
    [AutoRegisteredXmlWriter]
    public class XmlWriter : IXmlWriter
    {
      /// <summary>
      /// Writes the transformation into XML node.
      /// </summary>
      public void WriteXML(object item, IWriter writer, System.Xml.XmlWriter xmlWriter)
      {
        TransformationD3 transformation = (TransformationD3)item;
        xmlWriter.WriteStartElement("TransformationD3");

        // The attribute names must match those read by XmlParser. Numbers are formatted with the
        // writer's culture, so the reader needs the same culture to read them back.
        xmlWriter.WriteAttributeString("OffsetX1", transformation.Offset.X1.ToString(writer.Culture));
        xmlWriter.WriteAttributeString("OffsetX2", transformation.Offset.X2.ToString(writer.Culture));
        xmlWriter.WriteAttributeString("OffsetX3", transformation.Offset.X3.ToString(writer.Culture));
        xmlWriter.WriteAttributeString("ScaleX1", transformation.Scale.X1.ToString(writer.Culture));
        xmlWriter.WriteAttributeString("ScaleX2", transformation.Scale.X2.ToString(writer.Culture));
        xmlWriter.WriteAttributeString("ScaleX3", transformation.Scale.X3.ToString(writer.Culture));
        xmlWriter.WriteAttributeString("AngleX1", transformation.AngleX1.ToString(writer.Culture));
        xmlWriter.WriteAttributeString("AngleX2", transformation.AngleX2.ToString(writer.Culture));
        xmlWriter.WriteAttributeString("AngleX3", transformation.AngleX3.ToString(writer.Culture));

        xmlWriter.WriteEndElement();
      }
    }
    /// <summary>
    /// Class to parse the transformation from XML.
    /// </summary>
    [AutoRegisteredXmlParser]
    public class XmlParser : IXmlParser
    {
      /// <summary>
      /// Reads the transformation from XML node.
      /// </summary>
      public object ParseXml(IReader reader, XmlReader xmlReader)
      {
        // The attributes are read from whatever node the reader is on after these two Read calls.
        // The reader's starting position must therefore fit this.
        xmlReader.Read();
        xmlReader.Read();
        // Fields are set directly, bypassing the setters. With _matrix null, the matrix is built
        // on first use.
        return new TransformationD3()
        {
          _matrix = null,
          _offset = new Vector3(LorsaRa.Common.XML.Helper.ParseDouble(xmlReader.GetAttribute("OffsetX1"), reader.Culture), 
            LorsaRa.Common.XML.Helper.ParseDouble(xmlReader.GetAttribute("OffsetX2"), reader.Culture), 
            LorsaRa.Common.XML.Helper.ParseDouble(xmlReader.GetAttribute("OffsetX3"), reader.Culture)),
          _scale = new Vector3(LorsaRa.Common.XML.Helper.ParseDouble(xmlReader.GetAttribute("ScaleX1"), reader.Culture), 
            LorsaRa.Common.XML.Helper.ParseDouble(xmlReader.GetAttribute("ScaleX2"), reader.Culture), 
            LorsaRa.Common.XML.Helper.ParseDouble(xmlReader.GetAttribute("ScaleX3"), reader.Culture)),
          _angleX1 = LorsaRa.Common.XML.Helper.ParseDouble(xmlReader.GetAttribute("AngleX1"), reader.Culture),
          _angleX2 = LorsaRa.Common.XML.Helper.ParseDouble(xmlReader.GetAttribute("AngleX2"), reader.Culture),
          _angleX3 = LorsaRa.Common.XML.Helper.ParseDouble(xmlReader.GetAttribute("AngleX3"), reader.Culture)
        };
      }
    }
  }
}
