using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using static LorsaRa.Math.LinearAlgebra.Geometry.D2.Rectangle;
using LorsaRa.Modelling.Scene.Materials;
using System.Collections.Generic;
using static LorsaRa.Math.LinearAlgebra.Geometry.D2.Helper;

namespace LorsaRa.Modelling.Scene.Nodes.D2
{

	/// <summary>
	/// A class representing a 2D text node.
	/// </summary>
	public class TextNode : TextNode<Vector2>
	{

		/// <summary>
		/// The class that is used for the deserialization of an object.
		/// </summary>
		public new class Activator : SceneNode<Vector2>.Activator
		{

			/// <summary>
			/// Create a new <see cref="object"/> by a <see cref="IDeserializationData"/>.
			/// </summary>
			/// <param name="data">The deseriliaziation data.</param>
			public override object CreateObject(IDeserializationData data) {
				// A missing material is passed as null here, unlike the one-argument constructor,
				// which supplies a default.
				return new TextNode(
					(string)data.GetPropertyValue("Value"),
					data.GetPropertyValue("Material", (TextMaterial<Vector2>)null));
			}

		}



		#region Constructors

		/// <summary>
		/// Create a new 2D text node.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="material">The material of the text.</param>
		public TextNode(string text, TextMaterial<Vector2> material) : base(text, material) { }

		/// <summary>
		/// Create a new 2D text node.
		/// </summary>
		/// <param name="value">The text or ResourceId.</param>
		public TextNode(string value) : base(value, new TextMaterial<Vector2>()) { }

		/// <summary>
		/// Create a new 2D text node.
		/// </summary>
		public TextNode() : base(string.Empty, new TextMaterial<Vector2>()) { }

		#endregion



		#region IHaveBoundingBox<Vector2> Members

		/// <summary>
		/// Create an <see cref="IIntersectable{T}"/> that is used for intersection with a space line or space plane.
		/// </summary>
		/// <param name="transformation">The global transformation.</param>
		public override IIntersectable<Vector2> CreateIntersectable(ITransformation<Vector2, double> transformation) {
			// The rectangle is centred on the origin, so it is first shifted by the anchor offset
			// and only then taken through the node's global and the given transformation.
			Size2 halfSize = SizeWithContentBox / 2;
			transformation = MatrixD2.Translation(GetCenterOffset(Material.Box.Anchor, halfSize))
				.AppendIfNotNull(GlobalTransformation)
				.AppendIfNotNull(transformation);
			return new RectangleIntersectable(halfSize, transformation.ToMatrixD2());
		}

		/// <summary>
		/// Grow the bounding box by ths node.
		/// </summary>
		/// <param name="minCorner">The corner with the smallest values of the bounding box.</param>
		/// <param name="maxCorner">The corner with the largest values of the bounding box.</param>
		/// <param name="transformation">The global transformation.</param>
		public override void GrowBoundingBoxByThisNode(ref Vector2 minCorner, ref Vector2 maxCorner, ITransformation<Vector2, double> transformation) {
			// Empty text adds nothing, so an empty label never widens the box.
			if (string.IsNullOrEmpty(Value)) return;
			Size2 halfSize = SizeWithContentBox / 2;
			// Corners are built around the shifted centre so the anchor point stays at the node
			// origin.
			IList<Vector2> points = Math.LinearAlgebra.Geometry.D2.BoundingBox.CreateCorners(GetCenterOffset(Material.Box.Anchor, halfSize), new Vector2(halfSize.Width, halfSize.Height));
			points.Grow(ref minCorner, ref maxCorner, transformation);
		}

		/// <summary>
		/// Create a Bounding Box of the content of this Node.
		/// </summary>
		/// <param name="transformation">The global transformation.</param>
		/// <returns>
		/// The Bounding Box of the Content or null if the node has no content.
		/// </returns>
		public override OrientedBoundingBox<Vector2> CreateOrientedBoundingBoxOfThisNode(ITransformation<Vector2, double> transformation) {
			if (string.IsNullOrEmpty(Value)) return null;
			Size2 halfSize = SizeWithContentBox / 2;
			ITransformation<Vector2, double> totalTransformation = MatrixD2.Translation(GetCenterOffset(Material.Box.Anchor, halfSize));
			// Unlike CreateIntersectable, the node's GlobalTransformation is not appended here;
			// only the given transformation is.
			if (transformation != null) totalTransformation = totalTransformation.Append(transformation);
			return new OrientedBoundingBox(new Vector2(halfSize.Width, halfSize.Height), totalTransformation);
		}


		/// <summary>
		/// Returns the shift from the anchor point to the box centre; for a 10 by 4 box anchored
		/// BottomLeft the half size is 5 by 2 and the centre lies at (5, 2). MiddleCenter and any
		/// unlisted value give zero.
		/// </summary>
		private static Vector2 GetCenterOffset(RelativePositions anchor, Size2 halfSize) {
			switch (anchor) {
				case RelativePositions.BottomCenter:
					return new Vector2(0, halfSize.Height);
				case RelativePositions.BottomLeft:
					return new Vector2(halfSize.Width, halfSize.Height);
				case RelativePositions.BottomRight:
					return new Vector2(-halfSize.Width, halfSize.Height);
				case RelativePositions.MiddleLeft:
					return new Vector2(halfSize.Width, 0);
				case RelativePositions.MiddleRight:
					return new Vector2(-halfSize.Width, 0);
				case RelativePositions.TopCenter:
					return new Vector2(0, -halfSize.Height);
				case RelativePositions.TopLeft:
					return new Vector2(halfSize.Width, -halfSize.Height);
				case RelativePositions.TopRight:
					return new Vector2(-halfSize.Width, -halfSize.Height);
				default:
					return Vector2.Zero;
			}
		}

		#endregion

	}

}
