/*
 * Wraps a Plane or a Line as a 3D working plane scene node. The Activator chooses the constructor
 * from the runtime type of the stored "Geometry" value, and any value that is not a Plane goes to
 * the Line overload. Normal reports the geometry's normal in the node's transformed frame.
 */
using System;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.WorkingPlane.D3;

namespace LorsaRa.Modelling.Scene.Nodes.D3
{
	public class WorkingPlane : LorsaRa.Modelling.Scene.Nodes.WorkingPlane<Vector3>
	{
		#region Definitions

		public class Activator : SceneNode<Vector3>.Activator
		{
			#region Methods

			public override Object CreateObject(IDeserializationData data)
			{
				Object geometry = data.GetPropertyValue("Geometry");

				if(geometry is Plane)
				{
					return new WorkingPlane(geometry as Plane);
				}

				return new WorkingPlane(geometry as Line);
			}

			#endregion
		}

		#endregion

		#region Constructors

		public WorkingPlane(Plane plane)
			: base(plane)
		{

		}

		public WorkingPlane(Line line)
			: base(line)
		{

		}

		#endregion

		#region Properties

		public Vector3 Normal
		{
			get
			{
				// TransformVector ignores translation, and the result is not renormalized, so a
				// scaling transformation changes its length.
				return Transformation == null ? Geometry.Normal : Transformation.TransformVector(Geometry.Normal);
			}
		}

		#endregion
	}
}
