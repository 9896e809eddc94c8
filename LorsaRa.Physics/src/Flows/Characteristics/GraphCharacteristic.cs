/*
 * Abstract base for a flow characteristic drawn as spline curves on a graph page. It holds the
 * page, derives its X and Y axes and its set of valid states from that page on first read, and
 * caches them until a new page is set or a deep clone is made. Subclasses supply the spline-set
 * interpolation, the Y axis, the names and the page factory. The static property definitions give
 * each exposed property a display name and read-only flags. Serialize writes the same four values
 * that Activator.FillProperties reads back by property name.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Physics.Flows.Characteristics.HxDiagram;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Physics.Flows.Characteristics
{
	public abstract class GraphCharacteristic : ValidStatesBase<Double>, IGraphCharacteristic
	{
		#region Private Members
		private SplineSetsWithAxesPage _page;
		private Boolean _allowStateInterpolation;
		/// <summary>
		/// Cache filled by CreateValidStatesContainment; null means it has not been built yet.
		/// </summary>
		private IContainment<Double> _validStates;
		/// <summary>
		/// Axis caches filled on the first read of XAxis or YAxis; while null, the axis is looked
		/// up again on each read.
		/// </summary>
		private Axis _xAxis;
		private Axis _yAxis;
		private IQuality<Double> _xAxisQuality;
		private IQuality<Double> _yAxisQuality;
		#endregion

		#region Property Definitions Static
		//---
		public static readonly IProperty PageProperty;
		//---
		public static readonly IProperty NameProperty;
		//---
		public static readonly IProperty XAxisProperty;
		//---
		public static readonly IProperty XAxisNameProperty;
		//---
		public static readonly IProperty XAxisQualityProperty;
		//---
		public static readonly IProperty YAxisProperty;

		//---
		public static readonly IProperty YAxisNameProperty;

		//---
		public static readonly IProperty YAxisQualityProperty;

		//---
		public static readonly IProperty AxesProperty;

		static GraphCharacteristic()
		{
			IProperty property;

			PageProperty = Common.PropertyDefinitions.Helper.PropertyOf<GraphCharacteristic>("Page", false, false, new ResourceValue<String>("Graph"));

			NameProperty = Common.PropertyDefinitions.Helper.PropertyOfReadOnly<GraphCharacteristic>("Name", new ResourceValue<String>("Name"));

			XAxisProperty = property = Common.PropertyDefinitions.Helper.PropertyOf<GraphCharacteristic>("XAxis", true, false, (MetadataCollection)null);
			// Display names are built from resource text once, when the type is first initialized,
			// so they keep the text looked up at that moment.
			Metadata.Name[property.Metadata] = ResourceValue<String>.GetValue("Axis") + " X";
			Metadata.IsReadOnly[property.Metadata] = false;
			Metadata.IsReadOnlyValue[property.Metadata] = false;
			Metadata.IsReadOnlyValueAccess[property.Metadata] = true;

			XAxisNameProperty = property = Common.PropertyDefinitions.Helper.PropertyOf<GraphCharacteristic>("XAxisName", true, false, (MetadataCollection)null);
			Metadata.Name[property.Metadata] = ResourceValue<String>.GetValue("Axis") + " X - " + ResourceValue<String>.GetValue("Name");
			// The axis-name properties set all three read-only flags, while the axis properties
			// above set only IsReadOnlyValueAccess.
			Metadata.IsReadOnly[property.Metadata] = true;
			Metadata.IsReadOnlyValue[property.Metadata] = true;
			Metadata.IsReadOnlyValueAccess[property.Metadata] = true;

			XAxisQualityProperty = property = Common.PropertyDefinitions.Helper.PropertyOf<GraphCharacteristic>("XAxisQuality", true, false, (MetadataCollection)null);
			Metadata.Name[property.Metadata] = ResourceValue<String>.GetValue("Axis") + " X - " + ResourceValue<String>.GetValue("Quality_Name");
			Metadata.IsReadOnly[property.Metadata] = false;
			// The quality properties reverse the axis pattern: IsReadOnlyValue is set and
			// IsReadOnlyValueAccess is cleared.
			Metadata.IsReadOnlyValue[property.Metadata] = true;
			Metadata.IsReadOnlyValueAccess[property.Metadata] = false;

			YAxisProperty = property = Common.PropertyDefinitions.Helper.PropertyOf<GraphCharacteristic>("YAxis", true, false, (MetadataCollection)null);
			Metadata.Name[property.Metadata] = ResourceValue<String>.GetValue("Axis") + " Y";
			Metadata.IsReadOnly[property.Metadata] = false;
			Metadata.IsReadOnlyValue[property.Metadata] = false;
			Metadata.IsReadOnlyValueAccess[property.Metadata] = true;

			YAxisNameProperty = property = Common.PropertyDefinitions.Helper.PropertyOf<GraphCharacteristic>("YAxisName", true, false, (MetadataCollection)null);
			Metadata.Name[property.Metadata] = ResourceValue<String>.GetValue("Axis") + " Y - " + ResourceValue<String>.GetValue("Name");
			Metadata.IsReadOnly[property.Metadata] = true;
			Metadata.IsReadOnlyValue[property.Metadata] = true;
			Metadata.IsReadOnlyValueAccess[property.Metadata] = true;

			YAxisQualityProperty = property = Common.PropertyDefinitions.Helper.PropertyOf<GraphCharacteristic>("YAxisQuality", true, false, (MetadataCollection)null);
			Metadata.Name[property.Metadata] = ResourceValue<String>.GetValue("Axis") + " Y - " + ResourceValue<String>.GetValue("Quality_Name");
			Metadata.IsReadOnly[property.Metadata] = false;
			Metadata.IsReadOnlyValue[property.Metadata] = true;
			Metadata.IsReadOnlyValueAccess[property.Metadata] = false;

			// This definition passes a null IValue<String> where the others pass metadata.
			AxesProperty = Common.PropertyDefinitions.Helper.PropertyOf<GraphCharacteristic>("Axes", false, true, (IValue<String>)null);
		}

		#endregion

		#region Constructors
		protected GraphCharacteristic()
		{ }

		public GraphCharacteristic(IQuality<Double> xAxisQuality, IQuality<Double> yAxisQuality)
		{
			this._xAxisQuality = xAxisQuality;
			this._yAxisQuality = yAxisQuality;
		}
		#endregion

		#region IPage<SplineSetsWithAxes> Members
		public SplineSetsWithAxesPage Page
		{
			get { return this._page; }
			set
			{
				// Setting the same page again returns early, so the caches are kept.
				if (_page == value) { return; }

				// The cached axes and valid states are reset here so they are rebuilt from the new
				// page.
				this._validStates = null;
				this._xAxis = null;
				this._yAxis = null;
				this.SetValue(nameof(this.Page), value, ref _page, false);
			}
		}
		#endregion

		#region ISurface Members
		public PlacedSplineSetsWithAxes Graph
		{
			get
			{
				// Null when no page is set; otherwise the page's single placed item.
				return this.Page?.SingleItem;
			}
		}
		#endregion

		#region Public Properties
		public Boolean AllowStateInterpolation
		{
			get => this._allowStateInterpolation;
			set
			{
				if (_allowStateInterpolation == value) { return; }

				this.SetValue(nameof(this.AllowStateInterpolation), value, ref this._allowStateInterpolation, true);
			}
		}
		#endregion

		#region ICharacteristic Members
		/// <summary>
		/// Built lazily on first read and then cached; it is rebuilt after a new page or a deep clone clears
		/// the cache.
		/// </summary>
		public override IContainment<Double> ValidStates
		{
			get
			{
				if (this._validStates is null)
				{
					// If the builder returns null, as it does in discrete mode without an
					// interpolation, the cache stays null and the builder runs again on the next
					// read.
					this._validStates = this.CreateValidStatesContainment();
				}
				return this._validStates;
			}
		}

		public Axis XAxis
		{
			get
			{
				if (this._xAxis is null)
				{
					// Null when there is no graph; a null result is not cached, so each read looks
					// again until a page is set.
					this._xAxis = this.GetXAxisFromPage();
				}
				return this._xAxis;
			}
		}

		public IQuality<Double> XAxisQuality
		{
			get => this._xAxisQuality;
			// The change flag compares by reference, so assigning an equal but distinct quality
			// object still counts as a change.
			set => this.SetValue(nameof(this.XAxisQuality), value != this._xAxisQuality, value, ref this._xAxisQuality, false);
		}

		public virtual String XAxisName => ResourceValue<String>.GetValue("VolumeFlow_Name");

		public Axis YAxis
		{
			get
			{
				if (this._yAxis is null)
				{
					// Subclasses decide which Y axis of the page is used.
					this._yAxis = this.GetYAxisFromPage();
				}
				return this._yAxis;
			}
		}

		public IQuality<Double> YAxisQuality
		{
			get => this._yAxisQuality;
			set => this.SetValue(nameof(this.YAxisQuality), value != this._yAxisQuality, value, ref this._yAxisQuality, false);
		}

		/// <summary>
		/// Null when there is no graph; otherwise a new array holding every X axis followed by
		/// every Y axis, so later edits to the page do not alter an array already returned.
		/// </summary>
		public IEnumerable<Axis> Axes =>
			this.Graph?.XAxes.Values.Concat(this.Graph.YAxes.Values).ToArray();
		#endregion

		#region IHaveAvailableProperties Members

		public virtual IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				// Nine definitions in a fixed order; for each axis the quality is listed before
				// the name.
				yield return PageProperty;
				yield return NameProperty;
				yield return XAxisProperty;
				yield return XAxisQualityProperty;
				yield return XAxisNameProperty;
				yield return YAxisProperty;
				yield return YAxisQualityProperty;
				yield return YAxisNameProperty;
				yield return AxesProperty;
			}
		}

		#endregion

		#region ISerializable Members

		public virtual void Serialize(ISerializationData data)
		{
			// Only the page, the interpolation flag and the two qualities are written; the axis
			// and valid-state caches are rebuilt from the page after loading.
			data.AddReferenceType<SplineSetsWithAxesPage>(this._page, nameof(this.Page));
			data.AddValueType<Boolean>(this._allowStateInterpolation, nameof(this.AllowStateInterpolation));
			data.Add(this._xAxisQuality, nameof(this.XAxisQuality), SerializationType.Xml);
			data.Add(this._yAxisQuality, nameof(this.YAxisQuality), SerializationType.Xml);
		}

		#endregion

		#region Overrides
		protected override IName DoGetStateName(Double state)
		{
			// Zero is checked first, so it always gets the shared ZeroStateContext name, even when
			// an interpolation item also has the value zero.
			if (state == 0.0)
			{
				return Flows.Characteristics.Helper.ZeroStateContext;
			}

			// Uses exact double comparison, so a state of 0.5000001 does not match an item of 0.5
			// and falls through to the base name; only the first matching item is checked for an
			// IName tag.
			var item = SplineSetInterpolation.Items.Where(i => i.Value == state).FirstOrDefault();
			if (item != null && item.Tag is IName)
			{
				return item.Tag as IName;
			}

			return base.DoGetStateName(state);
		}

		protected override Object DoClone(Object context)
		{
			var clone = base.DoClone(context) as GraphCharacteristic;
			// Only a deep clone gets its own copy of the page; the caches are then cleared so the
			// clone's axes and states come from that copy and not from the source page.
			if (Common.Helper.DoDeepClone(context))
			{
				clone._page = this.Page.Clone() as SplineSetsWithAxesPage;

				clone._validStates = null;
				clone._xAxis = null;
				clone._yAxis = null;
			}
			return clone;
		}
		#endregion

		#region Virtual Protected Methods
		protected virtual IContainment<Double> CreateValidStatesContainment()
		{
			// Wertebereich in Ordnung bringen
			var spInter = this.SplineSetInterpolation;
			// With interpolation allowed, any value within the span of the curve values is valid.
			// For example, items from 10 to 50 give [10, 50], which is joined with the single
			// point 0 by Or because 0 lies outside that span.
			if (AllowStateInterpolation)
			{
				var interval = spInter.Items.FullInterval;
				if (interval.Contains(0.0) == false)
				{
					return new ContainmentGroup<Double>(LogicalMultaryOperators.Or, interval, 0.0.ToContainment());
				}
				else
				{
					return interval;
				}
			}
			else
			{
				if (spInter == null) { return null; }

				// Without interpolation, only the curve values themselves are valid, in reverse
				// item order, with 0 appended when absent; for example, items 10, 20, 30 give 30,
				// 20, 10, 0.
				var list = spInter.Items.Select(i => i.Value).Reverse();
				if (list.Contains(0.0) == false)
				{
					list = list.Concat(0.0);
				}
				var array = list.ToArray();
				return array.ToContainment<Double>();
			}
		}

		protected virtual Axis GetXAxisFromPage()
		{
			var surface = this.Graph;
			// The X axis is looked up under the volume-flow key from Helper; a subclass can
			// override this to use a different X axis.
			return surface is not null ? surface.XAxes[Helper.VolumeFlowAxisKey] : null;
		}

		protected abstract Axis GetYAxisFromPage();

		#endregion

		#region Public Virtual Properties
		public abstract SplineSetInterpolation SplineSetInterpolation { get; }

		public abstract String Name { get; }

		public abstract String Description { get; }

		public abstract String YAxisName { get; }
		#endregion

		#region Public Methods
		/// <summary>
		/// Subclasses build a page whose axes cover the given ranges; both minimums default to 0.
		/// </summary>
		public abstract SplineSetsWithAxesPage CreatePage(double maxXValue, double maxYValue, double minXValue = 0, double minYValue = 0);

		#endregion

		#region Activator Class
		public abstract class Activator : IObjectActivator
		{

			public Boolean CanFillProperties { get => true; }

			/// <summary>
			/// Writes the backing fields directly rather than through the setters, so no change
			/// handling runs. The item must be a GraphCharacteristic, and the Boolean cast needs a
			/// stored boolean for AllowStateInterpolation.
			/// </summary>
			public virtual void FillProperties(IDeserializationData data, Object item)
			{
				(item as GraphCharacteristic)._page = data.GetPropertyValue(nameof(GraphCharacteristic.Page)) as SplineSetsWithAxesPage;

				(item as GraphCharacteristic)._allowStateInterpolation = (Boolean)data.GetPropertyValue(nameof(GraphCharacteristic.AllowStateInterpolation));

				(item as GraphCharacteristic)._xAxisQuality = (IQuality<Double>)data.GetPropertyValue(nameof(GraphCharacteristic.XAxisQuality));
				(item as GraphCharacteristic)._yAxisQuality = (IQuality<Double>)data.GetPropertyValue(nameof(GraphCharacteristic.YAxisQuality));
			}

			/// <summary>
			/// Concrete activators create the subclass instance; FillProperties sets only the
			/// fields declared in this class.
			/// </summary>
			public abstract Object CreateObject(IDeserializationData data);
		}
		#endregion
	}
}
