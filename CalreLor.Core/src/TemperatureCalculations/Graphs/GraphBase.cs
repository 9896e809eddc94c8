/*
 * Shared base for graphs that store their curves as a spline set on a single-graph page and expose
 * them as a characteristic with valid states, editable properties and serialization. Subclasses
 * supply the page layout and say where the X and Y axes sit on it. The base reads those axes and
 * the valid states lazily from the current page and caches them, and it clears those caches
 * whenever Page is replaced or the object is cloned. Serialize writes the page, the interpolation
 * flag, the axis qualities and the name. A subclass Activator creates an empty instance that
 * FillProperties restores from that same set of values.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Physics.Flows.Characteristics;
using System;
using System.Collections.Generic;
using System.Linq;


namespace CalreLor.Core.TemperatureCalculations.Graphs
{
    public abstract class GraphBase
        : ValidStatesBase<double>,
        ISerializable,
        IGraphCharacteristic,
        IHaveAvailableProperties
    {
        /// <summary>
        /// These descriptors are created once in the static constructor, and AvailableProperties
        /// lists them in this same order.
        /// </summary>
        public static readonly IProperty PageProperty;
        public static readonly IProperty NameProperty;
        public static readonly IProperty XAxisProperty;
        public static readonly IProperty XAxisQualityProperty;
        public static readonly IProperty XAxisNameProperty;
        public static readonly IProperty YAxisProperty;
        public static readonly IProperty YAxisQualityProperty;
        public static readonly IProperty YAxisNameProperty;

        /// <summary>
        /// Page is the single source of the axes and splines, while _validStates, _xAxis and _yAxis
        /// are caches derived from it, where null means not built yet.
        /// </summary>
        private SplineSetsWithAxesPage _page;
        private bool _allowStateInterpolation;
        private IContainment<double> _validStates;
        private Axis _xAxis;
        private Axis _yAxis;

        private IQuality<double> _xAxisQuality;
        private IQuality<double> _yAxisQuality;
        private string _name;

        #region Abstract Members

        public abstract string XAxisName { get; }

        public abstract string YAxisName { get; }

        public abstract SplineSetsWithAxesPage CreatePage(double maxXValue, double maxYValue, double minXValue = 0d, double minYValue = 0d);

        protected abstract Axis GetXAxisFromPage();
        protected abstract Axis GetYAxisFromPage();

        #endregion

        #region C'tors and Finalizer

        /// <summary>
        /// Registers each descriptor with a display name built from resources. The axis and quality
        /// properties are marked writable in metadata, while the two axis-name properties are
        /// marked read-only because their values come from the abstract XAxisName and YAxisName
        /// overrides.
        /// </summary>
        static GraphBase()
        {
            PageProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<GraphBase>
                ("Page",
                false,
                false,
                new ResourceValue<string>("Graph"));

            NameProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOfReadOnly<GraphBase>
                ("Name",
                new ResourceValue<string>("Name"));

            XAxisProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<GraphBase>
                ("XAxis",
                true,
                false);
            Metadata.Name[XAxisProperty.Metadata] = ResourceValue<string>.GetValue("Axis") + " " + "X";
            Metadata.IsReadOnly[XAxisProperty.Metadata] = false;
            Metadata.IsReadOnlyValue[XAxisProperty.Metadata] = false;
            Metadata.IsReadOnlyValueAccess[XAxisProperty.Metadata] = true;

            XAxisNameProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<GraphBase>
                ("XAxisName",
                true,
                false);
            Metadata.Name[XAxisNameProperty.Metadata] = ResourceValue<string>.GetValue("Axis") + " " + "X - " + ResourceValue<string>.GetValue("Name");
            Metadata.IsReadOnly[XAxisNameProperty.Metadata] = true;
            Metadata.IsReadOnlyValue[XAxisNameProperty.Metadata] = true;
            Metadata.IsReadOnlyValueAccess[XAxisNameProperty.Metadata] = true;

            XAxisQualityProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<GraphBase>
                ("XAxisQuality",
                true,
                false);
            Metadata.Name[XAxisQualityProperty.Metadata] = ResourceValue<string>.GetValue("Axis") + " " + "X" + " - " + ResourceValue<string>.GetValue("Quality_Name");
            Metadata.IsReadOnly[XAxisQualityProperty.Metadata] = false;
            Metadata.IsReadOnlyValue[XAxisQualityProperty.Metadata] = true;
            Metadata.IsReadOnlyValueAccess[XAxisQualityProperty.Metadata] = false;

            YAxisProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<GraphBase>
                ("YAxis",
                true,
                false);
            Metadata.Name[YAxisProperty.Metadata] = ResourceValue<string>.GetValue("Axis") + " " + "Y";
            Metadata.IsReadOnly[YAxisProperty.Metadata] = false;
            Metadata.IsReadOnlyValue[YAxisProperty.Metadata] = false;
            Metadata.IsReadOnlyValueAccess[YAxisProperty.Metadata] = true;

            YAxisNameProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<GraphBase>
                ("YAxisName",
                true,
                false);
            Metadata.Name[YAxisNameProperty.Metadata] = ResourceValue<string>.GetValue("Axis") + " " + "Y" + " - " + ResourceValue<string>.GetValue("Name");
            Metadata.IsReadOnly[YAxisNameProperty.Metadata] = true;
            Metadata.IsReadOnlyValue[YAxisNameProperty.Metadata] = true;
            Metadata.IsReadOnlyValueAccess[YAxisNameProperty.Metadata] = true;

            YAxisQualityProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<GraphBase>
                ("YAxisQuality",
                true,
                false);
            Metadata.Name[YAxisQualityProperty.Metadata] = ResourceValue<string>.GetValue("Axis") + " " + "Y" + " - " + ResourceValue<string>.GetValue("Quality_Name");
            Metadata.IsReadOnly[YAxisQualityProperty.Metadata] = false;
            Metadata.IsReadOnlyValue[YAxisQualityProperty.Metadata] = true;
            Metadata.IsReadOnlyValueAccess[YAxisQualityProperty.Metadata] = false;
        }

        protected GraphBase()
        { }

        /// <summary>
        /// Qualities may be null, as both shown subclasses pass them. The page is not created here,
        /// so Page stays null until it is assigned.
        /// </summary>
        public GraphBase(string name, IQuality<double> xAxisQuality, IQuality<double> yAxisQuality)
        {
            _name = name;
            _xAxisQuality = xAxisQuality;
            _yAxisQuality = yAxisQuality;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Reads the first spline set of the page's graph, whatever its key. The page must be set
        /// and hold at least one spline set, otherwise First throws.
        /// </summary>
        public virtual SplineSetInterpolation SplineSetInterpolation
        {
            get
            {
                return Page.SingleItem.SplineSets.First().Value;
            }
        }

        public SplineSetsWithAxesPage Page
        {
            get
            {
                return _page;
            }
            // Replacing the page resets the cached axes and valid states, so they are rebuilt
            // from the new page.
            set
            {
                // Assigning the same page returns early, which keeps the caches that were built
                // from it.
                if (_page == value) return;
                _validStates = null; _xAxis = null; _yAxis = null;
                SetValue("Page", value, ref _page, true);
            }
        }

        /// <summary>
        /// A null-safe shortcut to the page's single graph, unlike SplineSetInterpolation and the
        /// axis getters, which dereference Page directly.
        /// </summary>
        public PlacedSplineSetsWithAxes Graph
        {
            get
            {
                if (Page != null)
                {
                    return Page.SingleItem;
                }
                else
                {
                    return null;
                }
            }
        }



        public bool AllowStateInterpolation
        {
            get { return _allowStateInterpolation; }
            // This flag decides in CreateValidStatesContainment whether valid states form a
            // continuous interval or a list of discrete curve values.
            set { SetValue("AllowStateInterpolation", _allowStateInterpolation != value, value, ref _allowStateInterpolation, true); }
        }

        public override IContainment<double> ValidStates
        {
            get
            {
                // The containment is built on first read from the current spline set and reused
                // until Page changes.
                if (_validStates == null)
                {
                    _validStates = CreateValidStatesContainment();
                }

                return _validStates;
            }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Description
        {
            get { return null; }
        }


        public Axis XAxis
        {
            get
            {
                // The axis is resolved through the subclass on first use, so the page must be set
                // before it is read, and the result stays cached until Page is replaced.
                if (_xAxis == null)
                {
                    _xAxis = GetXAxisFromPage();
                }

                return _xAxis;
            }
        }

        public IQuality<double> XAxisQuality
        {
            get { return _xAxisQuality; }
            set { SetValue("XAxisQuality", _xAxisQuality != value, value, ref _xAxisQuality, false); }
        }

        public Axis YAxis
        {
            get
            {
                if (_yAxis == null)
                {
                    _yAxis = GetYAxisFromPage();
                }

                return _yAxis;
            }
        }

        public IQuality<double> YAxisQuality
        {
            get { return _yAxisQuality; }
            set { SetValue("YAxisQuality", _yAxisQuality != value, value, ref _yAxisQuality, false); }
        }

        /// <summary>
        /// Yields the eight descriptors in a fixed order, and subclasses may override this to add
        /// their own.
        /// </summary>
        public virtual IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return PageProperty;
                yield return NameProperty;
                yield return XAxisProperty;
                yield return XAxisQualityProperty;
                yield return XAxisNameProperty;
                yield return YAxisProperty;
                yield return YAxisQualityProperty;
                yield return YAxisNameProperty;
            }
        }

        #endregion        

        #region Public Methods

        /// <summary>
        /// Writes the page as a reference and the remaining values as elements. The cached axes and
        /// valid states are not stored because they are rebuilt from the page after loading.
        /// </summary>
        public virtual void Serialize(ISerializationData data)
        {
            data.AddReferenceType(_page, "Page");
            data.AddValueType(_allowStateInterpolation, "AllowStateInterpolation");
            data.Add(_xAxisQuality, "XAxisQuality", SerializationType.ElementSerialization);
            data.Add(_yAxisQuality, "YAxisQuality", SerializationType.ElementSerialization);
            data.Add(Name, "Name", SerializationType.ElementSerialization);
        }

        #endregion

        #region Overriden Methods

        protected override object DoClone(object context)
        {
            // Gives the clone its own copy of the page, then clears the caches so its axes and
            // valid states are rebuilt from that copy instead of sharing objects with the
            // original.
            GraphBase obj = base.DoClone(context) as GraphBase;

            obj.Page = Page.Clone() as SplineSetsWithAxesPage;
            obj._validStates = null;
            obj._xAxis = null;
            obj._yAxis = null;

            return obj;
        }

        #endregion

        #region Helper Methods

        protected virtual IContainment<double> CreateValidStatesContainment()
        {
            SplineSetInterpolation splines = SplineSetInterpolation;

            if (AllowStateInterpolation)
            {
                // With interpolation, any value across the spline items' full interval is valid.
                // For example, items spanning 1 to 3 give [1,3], and because that interval lacks 0
                // the result is the interval OR the single point 0.
                IInterval<double> interval = splines.Items.FullInterval;

                if (interval.Contains(0d) == false)
                {
                    return new ContainmentGroup<double>(LogicalMultaryOperators.Or, interval, LorsaRa.Common.Containments.Helper.ToContainment(0d));
                }
                else
                {
                    return interval;
                }
            }
            else
            {
                // Without interpolation, only the item values themselves are valid, in reverse
                // item order, and 0 is appended when missing. For example, items with values 1, 2
                // and 3 give 3, 2, 1, 0.
                IEnumerable<double> stateValues = splines.Items.Select(i => i.Value).Reverse();
                if (stateValues.Contains(0d) == false)
                {
                    stateValues = stateValues.Concat(0d);
                }

                return stateValues.ToArray().ToContainment<double>();
            }
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// CanFillProperties returns true, signalling that FillProperties should populate the bare
        /// instance that a subclass returns from CreateObject.
        /// </summary>
        public abstract class Activator
            : IObjectActivator
        {
            public abstract object CreateObject(IDeserializationData data);

            public bool CanFillProperties
            {
                get { return true; }
            }

            /// <summary>
            /// Page goes through its setter so the caches reset, while the flag, the qualities and
            /// the name are written straight to fields, bypassing SetValue. The name read here
            /// replaces the one set by the subclass constructor, with null passed as its default.
            /// </summary>
            public virtual void FillProperties(IDeserializationData data, object item)
            {
                (item as GraphBase).Page = data.GetPropertyValue("Page") as SplineSetsWithAxesPage;
                (item as GraphBase)._allowStateInterpolation = (bool)data.GetPropertyValue("AllowStateInterpolation");
                (item as GraphBase)._xAxisQuality = (IQuality<double>)data.GetPropertyValue("XAxisQuality");
                (item as GraphBase)._yAxisQuality = (IQuality<double>)data.GetPropertyValue("YAxisQuality");
                (item as GraphBase)._name = data.GetPropertyValue("Name", null as string);
            }
        }

        #endregion
    }
}
