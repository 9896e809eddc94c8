using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.WorkingPlane.D2;

namespace LorsaRa.Modelling.Scene.Nodes.D2
{

	/// <summary>
	/// A node in 2D that represents a working plane.
	/// </summary>
	public class WorkingPlane : WorkingPlane<Vector2>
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
				// Only the geometry is read back; no other stored value is passed to the new
				// plane.
				return new WorkingPlane(
					(Plane)data.GetPropertyValue("Geometry"));
			}

		}



		/// <summary>
		/// Create a new 2D working plane node.
		/// </summary>
		/// <param name="plane">The plane.</param>
		public WorkingPlane(Plane plane) : base(plane) { }
	}
}
