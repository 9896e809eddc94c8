/*
 * Precomputes per-face normals for a parametric mesh and hands them out as pairs while the mesh is
 * being built. Begin must run first. It reads mesh points through the meshing state's UV index
 * grid and fills a padded normal grid. GetValue and AddValue then read a pair from that grid at
 * the state's current position. End drops the state, the channel and the grid.
 */
using System;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
	public class PolygonNormalFiller : ISlowChannelFiller<Vector3>
	{
		/// <summary>
		/// Padded by one cell on each side: the normal of cell (i, k) sits at (i + 1, k + 1), so
		/// reads at index 0 or the last index stay in range. With USegCount 3 there are 5 rows, and
		/// rows 1 to 3 hold computed normals.
		/// </summary>
		private Vector3[,] _uvNormals;
		private MeshingState<Vector3> _meshingState;
		private Channel<string, Tuple<Vector3, Vector3>> _channel;

		#region ISlowChannelFiller

		public bool ValuesAreEqual(object o1, object o2)
		{
			if (o1.GetType() != typeof(Tuple<Vector3, Vector3>) ||
				o2.GetType() != typeof(Tuple<Vector3, Vector3>))		// Should never be true
				return false;

			return CompareNormal((Tuple<Vector3, Vector3>)o1, (Tuple<Vector3, Vector3>)o2);
		}

		public void Begin(IParametricMesher<Vector3> mesher, IMesh<Vector3> mesh, MeshingState<Vector3> state,
			IChannel<string> channel)
		{
			_meshingState = state;
			_channel = channel as Channel<string, Tuple<Vector3, Vector3>>;

			if (_meshingState == null)					
				return;

			var uSegmCount = _meshingState.USegCount + 2;
			var vSegmCount = _meshingState.VSegCount + 2;

			_uvNormals = new Vector3[uSegmCount, vSegmCount];		

			for (var i = 0; i < uSegmCount - 2; i++)
			{
				var j = i + 1;

				for (var k = 0; k < vSegmCount - 2; k++)
				{
					var l = k + 1;

					var normal = Plane.NormalFromPoints(mesh.Points[_meshingState.UVIndexes[i, k]],
						mesh.Points[_meshingState.UVIndexes[j, l]],
						mesh.Points[_meshingState.UVIndexes[i, l]]);

					// A degenerate first triangle gives a NaN normal, so the other triangle of the
					// same quad is used instead.
					if (double.IsNaN(normal.X1))		// Might be the unused vertex
					{
						normal = Plane.NormalFromPoints(mesh.Points[_meshingState.UVIndexes[i, k]],
							mesh.Points[_meshingState.UVIndexes[j, k]],
							mesh.Points[_meshingState.UVIndexes[j, l]]);
					}

					_uvNormals[j, l] = normal;
				}
			}

			// Columns 0 and last are padding and hold zero normals for each interior row.
			for (var i = 1; i < uSegmCount - 1; i++)
			{
				_uvNormals[i, vSegmCount - 1] = default(Vector3);
				_uvNormals[i, 0] = default(Vector3);
			}

			// When u is closed, the padding rows wrap: the last row copies row 1, and row 0 copies
			// the last computed row. Otherwise both padding rows are zero.
			if (_meshingState.UClosed)
			{
				for (var i = 1; i < vSegmCount - 1; i++)
				{
					_uvNormals[uSegmCount - 1, i] = _uvNormals[1, i];
					_uvNormals[0, i] = _uvNormals[uSegmCount - 2, i];
				}
			}
			else
			{
				for (var i = 1; i < vSegmCount - 1; i++)
				{
					_uvNormals[uSegmCount - 1, i] = default(Vector3);
					_uvNormals[0, i] = default(Vector3);
				}
			}
		}

		public void End()
		{
			_meshingState = null;
			_channel = null;
			_uvNormals = null;
		}

		public object GetValue()
		{
			return FillNormal(this);
		}

		public void AddValue()
		{
			_channel.Data.Add(FillNormal(this));
		}

		#endregion

		#region Methods

		private static Tuple<Vector3, Vector3> FillNormal(PolygonNormalFiller filler)
		{
			var state = filler._meshingState;

			if (state == null)		// Might happen
				return new Tuple<Vector3, Vector3>(Vector3.Zero, Vector3.Zero);

			// Vertical polylines pair the normal with the next row's normal, and all other states
			// pair it with the next column's normal.
			switch (state.State)
			{
				case MeshingState.MeshingPolylineHorizontal:
					return new Tuple<Vector3, Vector3>(filler._uvNormals[state.I, state.J], filler._uvNormals[state.I, state.Jpp]);
				case MeshingState.MeshingPolylineVertical:
					return new Tuple<Vector3, Vector3>(filler._uvNormals[state.I, state.J], filler._uvNormals[state.Ipp, state.J]);
				default:
					return new Tuple<Vector3, Vector3>(filler._uvNormals[state.I, state.J], filler._uvNormals[state.I, state.Jpp]);
			}
		}

		private static bool CompareNormal(Tuple<Vector3, Vector3> n1, Tuple<Vector3, Vector3> n2)
		{
			// Pairs match within 1e-6 per vector in either order, so (a, b) equals (b, a).
			return ((LinearAlgebra.Helper.VectorEqual(n1.Item1, n2.Item1, 1e-6) &&
				LinearAlgebra.Helper.VectorEqual(n1.Item2, n2.Item2, 1e-6)) ||
				(LinearAlgebra.Helper.VectorEqual(n1.Item1, n2.Item2, 1e-6) &&
				LinearAlgebra.Helper.VectorEqual(n1.Item2, n2.Item1, 1e-6)));		// Sometimes we have to mirror
		}

		#endregion
	}
}
