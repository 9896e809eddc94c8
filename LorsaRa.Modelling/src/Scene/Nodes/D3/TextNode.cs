/*
 * Represents text in 3D as a flat rectangle in the local XY plane whose size is
 * SizeWithContentBox. The rectangle is shifted from the origin according to the material box
 * anchor by GetCenterOffset. The same offset rectangle is used for hit testing, axis-aligned
 * bounds and oriented bounds. Empty text adds no bounds and yields no oriented box, but still
 * produces an intersectable.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using static LorsaRa.Math.LinearAlgebra.Geometry.D3.Rectangle;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.Scene.Nodes.D3
{
	public class TextNode : LorsaRa.Modelling.Scene.Nodes.TextNode<Vector3>
	{
		#region Definitions

		/// <summary>
		/// A missing "Material" property falls back to null and is passed to the constructor as is.
		/// </summary>
		public class Activator : SceneNode<Vector3>.Activator
		{
			public override Object CreateObject(IDeserializationData data)
			{
				return new TextNode((String)data.GetPropertyValue("Value"), data.GetPropertyValue<TextMaterial<Vector3>>("Material", null));
			}
		}

		#endregion

		#region Constructors

		public TextNode(String text, TextMaterial<Vector3> material)
			: base(text, material)
		{
		}

		/// <summary>
		/// These constructors supply a new default TextMaterial, so Material is set for text
		/// created without one.
		/// </summary>
		public TextNode(String value)
			: base(value, new TextMaterial<Vector3>())
		{
		}

		public TextNode()
			: base(String.Empty, new TextMaterial<Vector3>())
		{
		}

		#endregion

		#region Methods

		public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, Double> transformation)
		{
			Size2 halfSize = SizeWithContentBox / 2;

			// The offset is applied first, then GlobalTransformation, then the given
			// transformation; AppendIfNotNull skips any that are null.
			transformation = MatrixD3.Translation(GetCenterOffset(Material.Box.Anchor, halfSize)).AppendIfNotNull(GlobalTransformation).AppendIfNotNull(transformation);

			return new RectangleIntersectable(halfSize, LorsaRa.Math.LinearAlgebra.Helper.ToMatrixD3(transformation));
		}

		public override void GrowBoundingBoxByThisNode(ref Vector3 min, ref Vector3 max, ITransformation<Vector3, Double> transformation)
		{
			if(String.IsNullOrEmpty(Value))
			{
				return;
			}

			Size2 halfSize = SizeWithContentBox / 2;

			// Only the given transformation is applied to the offset rectangle's corners; depth
			// half-size is zero because the text is flat.
			LorsaRa.Math.LinearAlgebra.Geometry.D3.Helper.Grow(LorsaRa.Math.LinearAlgebra.Geometry.D3.BoundingBox.CreateCorners(GetCenterOffset(Material.Box.Anchor, halfSize), new Vector3((Vector2)halfSize, 0)), ref min, ref max, transformation);
		}

		public override OrientedBoundingBox<Vector3> CreateOrientedBoundingBoxOfThisNode(ITransformation<Vector3, Double> transformation)
		{
			if (String.IsNullOrEmpty(Value))
			{
				return null;
			}

			Size2 halfSize = SizeWithContentBox / 2;

			// The anchor offset comes first and the optional transformation is appended after it.
			ITransformation<Vector3, Double> compositeTransformation = MatrixD3.Translation(GetCenterOffset(Material.Box.Anchor, halfSize));

			if (transformation != null)
			{
				compositeTransformation = compositeTransformation.Append(transformation);
			}

			return new LorsaRa.Math.LinearAlgebra.Geometry.D3.OrientedBoundingBox(new Vector3((Vector2)halfSize, 0), compositeTransformation);
		}

		/// <summary>
		/// Returns the rectangle centre relative to the anchor point: a Top anchor moves the centre
		/// up and a Right anchor moves it right. Example: half size 4 by 1 with TopLeft gives (-4,
		/// 1, 0). The default covers MiddleCenter and any other value.
		/// </summary>
		private Vector3 GetCenterOffset(RelativePositions anchor, Size2 halfSize)
		{
			switch (anchor)
			{
				case RelativePositions.TopCenter:
					return new Vector3(0, halfSize.Height, 0);
				case RelativePositions.TopRight:
					return new Vector3(halfSize.Width, halfSize.Height, 0);
				case RelativePositions.TopLeft:
					return new Vector3(-halfSize.Width, halfSize.Height, 0);
				case RelativePositions.MiddleRight:
					return new Vector3(halfSize.Width, 0, 0);
				case RelativePositions.MiddleLeft:
					return new Vector3(-halfSize.Width, 0, 0);
				case RelativePositions.BottomCenter:
					return new Vector3(0, -halfSize.Height, 0);
				case RelativePositions.BottomRight:
					return new Vector3(halfSize.Width, -halfSize.Height, 0);
				case RelativePositions.BottomLeft:
					return new Vector3(-halfSize.Width, -halfSize.Height, 0);
				default: //RelativePositions.MiddleCenter
					return Vector3.Zero;
			}
		}

		#endregion
	}
}
