/*
 * A geometry node that answers snap queries by delegating to its working-plane geometry.
 */
using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.WorkingPlane;

namespace LorsaRa.Modelling.Scene.Nodes
{
	public abstract class WorkingPlane<V> : GeometryNode<IWorkingPlaneGeometry<V>, V>
		where V : struct, IVector<V, Double>
	{
		#region Constructors

		public WorkingPlane(IWorkingPlaneGeometry<V> workingPlaneGeometry) : base(workingPlaneGeometry)
		{
		}

		#endregion
		
		/// <summary>
		/// Passes the node's GlobalTransformation to the snap parameters before delegating. With no
		/// geometry it returns false and leaves snapPoint untouched.
		/// </summary>
		public Boolean GetSnapPoint(ISnapParameters<V> snapParameters, ref SnapPoint<V> snapPoint)
		{
			var geometry = Geometry;

			if (geometry != null)
			{
				snapParameters.ToWorldTransformation = GlobalTransformation;
				return geometry.GetSnapPoint(snapParameters, ref snapPoint);
			}

			return false;
		}
	}
}
