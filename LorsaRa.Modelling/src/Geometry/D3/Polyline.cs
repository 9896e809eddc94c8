using System;
using System.ComponentModel;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using System.Linq;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Modelling.Geometry.D3
{
	/// <summary>
	/// Defines a polyline consisting of many points.
	/// </summary>
	public class Polyline : PolylineBase<LorsaRa.Math.LinearAlgebra.Geometry.D3.Polyline>, I2DCollapsible {
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="points">The points.</param>
		public Polyline(INotifyChangeList<Vector3> points)
			: base(new LorsaRa.Math.LinearAlgebra.Geometry.D3.Polyline(points)) {
			((INotifyPropertyChanged)points).PropertyChanged += OnPointsChanged;
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public Polyline()
			: this(new NotifyChangeList<Vector3>(false)) {
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="polyline">The mathematical representation.</param>
		protected Polyline(LorsaRa.Math.LinearAlgebra.Geometry.D3.Polyline polyline)
			: base(polyline) {
			((INotifyPropertyChanged)polyline.Points).PropertyChanged += OnPointsChanged;
		}

		#region I2DCollapsible Members

		/// <summary>
		/// Gets the 2D equivalent of this geometry after all transformations and pre-transformations are removed from it..
		/// </summary>
		/// <value>The non transformed2 D equivalent.</value>
		public IGeometry<Vector2> NonTransformed2DEquivalent {
			// Forwards to the mathematical polyline. Any transformation held by this wrapper is
			// not applied to the result.
			get {
				return MathGeometry.NonTransformed2DEquivalent;
			}
		}

		#endregion

		/// <summary>
		/// Called when the points changed.
		/// </summary>
		private void OnPointsChanged(object sender, PropertyChangedEventArgs e) {
			// Only indexed item changes count as an edit. Other property changes on the list, such
			// as a count or flag notification, leave caches untouched and raise nothing.
			IndexedItemsChangedEventArgs<int> indexedItemsArgs = e as IndexedItemsChangedEventArgs<int>;
			if (indexedItemsArgs != null) {
				// Clears the caches before raising the mesh change, so listeners see the updated
				// geometry.
				MathGeometry.InvalidateCachedValues();
				OnMeshChanged();
			}
		}

		#region Activator class

		/// <summary>
		/// Activator for the geometries.
		/// </summary>
		public new class Activator : Geometry<LorsaRa.Math.LinearAlgebra.Geometry.D3.Polyline, Vector3>.Activator {
			/// <summary>
			/// Creates the object to be serialized using the provided deserialization data.
			/// </summary>
			/// <param name="data">The deserialization data.</param>
			/// <returns>Creates the object to be deserialized.</returns>
			public override object CreateObject(IDeserializationData data) {
				// Rebuilt polylines come through the protected constructor, which attaches
				// OnPointsChanged too, so point edits after loading refresh the caches.
				return new Polyline((LorsaRa.Math.LinearAlgebra.Geometry.D3.Polyline)data.GetPropertyValue("MathGeometry"));
			}
		}

		#endregion
	}
}
