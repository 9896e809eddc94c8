/*
 * Stores one pair of normals per entry in a channel named "PolygonNormals". Transform maps both
 * vectors of each non-null pair through TransformVector. AddDefault appends count zero pairs.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
	public class PolygonNormalsChannel : GeometryChannel<string, Tuple<Vector3, Vector3>, Vector3>	
	{
		#region Construction

		public PolygonNormalsChannel(int capacity)
			: base("PolygonNormals", new List<Tuple<Vector3, Vector3>>(capacity))
		{ }

		#endregion

		#region Transformations

		public override void Transform(ITransformation<Vector3, double> transformation)
		{
			for (var i = 0; i < Data.Count; i++)
			{
				var n = Data[i];

				if (n != null)
					Data[i] = new Tuple<Vector3, Vector3>(transformation.TransformVector(n.Item1),
						transformation.TransformVector(n.Item2));
			}
		}

		public override void AddDefault(int count)
		{ 
			LorsaRa.Common.Collections.Helper.TryEnsureCapacity(Data, count);

			// Every default entry added here shares this one immutable tuple instance.
			var v = Tuple.Create(Vector3.Zero, Vector3.Zero);

			for (var i = 0; i < count; i++)
				Data.Add(v);
		}

		#endregion
	}
}
