/*
 * Lets the user change the spline type of one graph function and add another spline built on the
 * same points. Setting GraphFunction runs PrepareSplineFactories, which clears the four factory
 * properties and refills them from the owning editor's SplineFactories: the type list holds
 * factories whose Spline.ValidPointCount contains the current point count, and the from-points
 * list holds those same factories minus any already used by a function sharing the same Points
 * instance. Choosing a different ItemSplineFactory afterwards converts the function through
 * ChangeSplineType and shows that factory's editor. Each property raises PropertyChanged, so bound
 * controls follow these updates.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using LorsaRa.Math.LinearAlgebra;   
using LorsaRa.Math.Functions.Interpolations;

namespace LorsaRa.Math.WPF
{
    /// <summary>
    /// Editor for spline specific properties of a <see cref="SplineInterpolation"/>.
    /// </summary>
    public partial class GraphItemSplineInterpolationEditor : UserControl, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Function whose spline type is edited; replacing it rebuilds every factory list through
        /// PrepareSplineFactories.
        /// </summary>
        private GraphItemFunction _graphFunction;
        /// <summary>
        /// Owning editor, required non-null by the constructor; it supplies the full factory set,
        /// the function list and the EditSpline and EditSplinePoints actions.
        /// </summary>
        private GraphCanvasSplineInterpolationsEditor _splinesEditor;
        private SplineInterpolationGraphItemFactory _itemSplineFactory;
        /// <summary>
        /// Factory that OnAddSplineFromPoints uses to build the added spline.
        /// </summary>
        private SplineInterpolationGraphItemFactory _itemFromPointsSplineFactory;
        private SplineInterpolationGraphItemFactories _itemSplineFactories;
        private SplineInterpolationGraphItemFactories _itemFromPointsSplineFactories;

        #endregion
        #region Constructors and Destructor

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>       
        /// <param name="splinesEditor">Splines editor.</param>
        public GraphItemSplineInterpolationEditor(GraphCanvasSplineInterpolationsEditor splinesEditor)
        {
            // The check comes before InitializeComponent, so SplineFactories and the click
            // handlers never reach a null editor.
            if (splinesEditor == null)
            {
                throw new ArgumentNullException("splinesEditor");
            }

            _splinesEditor = splinesEditor;
            InitializeComponent();
        }

        #endregion
        #region Public Instance Properties

        /// <summary>
        /// Gets splines editor.
        /// </summary>
        public GraphCanvasSplineInterpolationsEditor SplinesEditor
        {
            get
            {
                return _splinesEditor;
            }
        }

        /// <summary>
        /// Gets or sets editor.
        /// </summary>
        public FrameworkElement Editor
        {
            get
            {
                // Returns null when the hosted content is not a FrameworkElement.
                return (_editorParent.Content as FrameworkElement);
            }
            set
            {
                _editorParent.Content = value;
                // An empty host is collapsed, so it takes no layout space.
                _editorParent.Visibility = (value != null ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Gets or sets graph function.
        /// </summary>
        public GraphItemFunction GraphFunction
        {
            get
            {
                return _graphFunction;
            }
            set
            {
                // Reassigning the same function neither rebuilds the lists nor raises
                // PropertyChanged.
                if (_graphFunction == value)
                {
                    return;
                }

                _graphFunction = value;
                PrepareSplineFactories();
                OnPropertyChanged("GraphFunction");
            }
        }

        /// <summary>
        /// Gets spline factories.
        /// </summary>
        public SplineInterpolationGraphItemFactories SplineFactories
        {
            get
            {
                // Delegated to the owning editor, so this full set is shared with it rather than
                // held here.
                return _splinesEditor.SplineFactories;
            }
        }

        /// <summary>
        /// Gets or sets spline factory.
        /// </summary>
        public SplineInterpolationGraphItemFactory ItemSplineFactory
        {
            get
            {
                return _itemSplineFactory;
            }
            set
            {
                if (_itemSplineFactory == value)
                {
                    return;
                }

                // Records whether the previous factory was null, which decides below whether the
                // function is converted.
                bool initial = (_itemSplineFactory == null);
                _itemSplineFactory = value;

                if (value != null)
                {
                    // Only a change from one non-null factory to another, such as a user picking
                    // another type, converts GraphFunction. Because PrepareSplineFactories resets
                    // this property to null before assigning the current factory, refreshing the
                    // lists never converts the function.
                    if (!initial)
                    {
                        ChangeSplineType();
                    }

                    // Shows the chosen factory's own editor through Editor, which also makes the
                    // host visible.
                    Editor = value.Editor;
                }
                else
                {
                    Editor = null;
                }

                OnPropertyChanged("ItemSplineFactory");
            }
        }

        /// <summary>
        /// Gets or sets spline factories.
        /// </summary>
        public SplineInterpolationGraphItemFactories ItemSplineFactories
        {
            get
            {
                return _itemSplineFactories;
            }
            set
            {
                if (_itemSplineFactories == value)
                {
                    return;
                }

                _itemSplineFactories = value;
                OnPropertyChanged("ItemSplineFactories");
            }
        }

        /// <summary>
        /// Gets or sets spline from points factory.
        /// </summary>
        public SplineInterpolationGraphItemFactory ItemFromPointsSplineFactory
        {
            get
            {
                return _itemFromPointsSplineFactory;
            }
            set
            {
                if (_itemFromPointsSplineFactory == value)
                {
                    return;
                }

                _itemFromPointsSplineFactory = value;
                OnPropertyChanged("ItemFromPointsSplineFactory");
            }
        }

        /// <summary>
        /// Gets or sets spline from points factories.
        /// </summary>
        public SplineInterpolationGraphItemFactories ItemFromPointsSplineFactories
        {
            get
            {
                return _itemFromPointsSplineFactories;
            }
            set
            {
                if (_itemFromPointsSplineFactories == value)
                {
                    return;
                }

                _itemFromPointsSplineFactories = value;
                OnPropertyChanged("ItemFromPointsSplineFactories");
            }
        }

        #endregion
        #region Public Instance Events

        /// <summary>
        /// Raised when a property was changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region Protected Instance Methods

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        #region Event Handling

        /// <summary>
        /// Called when "EditPoints" was clicked.
        /// </summary>
        private void OnEditPoints(object sender, RoutedEventArgs e)
        {
            // Point editing for the current function is handed to the owning editor.
            SplinesEditor.EditSplinePoints(GraphFunction);
        }

        /// <summary>
        /// Called when "AddSplineFromPoints" was clicked.
        /// </summary>
        private void OnAddSplineFromPoints(object sender, RoutedEventArgs e)
        {
            // Nothing is added when the from-points list was empty, which happens when every
            // factory accepting this point count is already used by a function sharing these
            // points.
            if (ItemFromPointsSplineFactory == null)
            {
                return;
            }

            // add item spline
            GraphItemFunction graphFunction = ItemFromPointsSplineFactory.Create(GraphFunction);
            // The new function joins the owning editor's list, so the scan in
            // PrepareSplineFactories sees it.
            SplinesEditor.Functions.Add(graphFunction);
            // Rebuilding the lists afterwards lets the from-points list take the function just
            // added into account.
            PrepareSplineFactories();
        }


        /// <summary>
        /// Prepares the spline factories. Sets current factory to show.
        /// </summary>
        private void PrepareSplineFactories()
        {
            // get factory for current spline
            SplineInterpolationGraphItemFactory currentFactory = SplineFactories.GetFactory(GraphFunction);

            // clear lists and current item
            ItemSplineFactory = null;
            ItemSplineFactories = null;
            ItemFromPointsSplineFactory = null;
            ItemFromPointsSplineFactories = null;

            // With no factory for the current function, all four properties stay null from the
            // reset above.
            if (currentFactory == null)
            {
                return;
            }

            // number of points
            int count = (GraphFunction.Function as SplineInterpolation).Points.Count;

            // create lists
            SplineInterpolationGraphItemFactories itemFactories = new SplineInterpolationGraphItemFactories();
            SplineInterpolationGraphItemFactories pointFactories = new SplineInterpolationGraphItemFactories();

            // points from other items
            Points points = null;

            // Captures the Points instance used below to find other functions built on the same
            // points.
            if (GraphFunction != null && GraphFunction.Function is SplineInterpolation)
            {
                points = (GraphFunction.Function as SplineInterpolation).Points;
            }

            // Used as a set: only the keys matter. Assigning by index instead of Add allows
            // several functions built by the same factory.
            Dictionary<SplineInterpolationGraphItemFactory, object> factoriesWithSamePoints = new Dictionary<SplineInterpolationGraphItemFactory, object>();

            if (points != null)
            {
                foreach (GraphItemFunction item in SplinesEditor.Functions)
                {
                    // Reference comparison: only functions holding this exact Points instance
                    // count, not ones with equal coordinates. When GraphFunction itself is in
                    // SplinesEditor.Functions, its own factory is excluded as well.
                    if (item.Function is SplineInterpolation && (object)(item.Function as SplineInterpolation).Points == (object)points)
                    {
                        factoriesWithSamePoints[SplineFactories.GetFactory(item)] = null;
                    }
                }
            }

            // go through spline factories 
            foreach (SplineInterpolationGraphItemFactory factory in SplineFactories)
            {
                // can only exist
                if (factory.Spline.ValidPointCount.Contains(count))
                {
                    // Example: with 3 points, a factory whose ValidPointCount contains 3 enters
                    // the type list; if a function sharing these Points was already built by it,
                    // it stays out of the from-points list.
                    itemFactories.Add(factory);

                    if (!factoriesWithSamePoints.ContainsKey(factory))
                    {
                        // add the factory
                        pointFactories.Add(factory);
                    }
                }
            }

            // current count
            if (itemFactories.Count > 0)
            {
                ItemSplineFactories = itemFactories;
                // Assigned after the list and while still null from the reset, so this only shows
                // the factory's editor and does not convert the function.
                ItemSplineFactory = currentFactory;
            }

            // from points
            if (pointFactories.Count > 0)
            {
                ItemFromPointsSplineFactories = pointFactories;
                // The first remaining factory becomes the default used by OnAddSplineFromPoints.
                ItemFromPointsSplineFactory = pointFactories[0];
            }
        }

        /// <summary>
        /// Called when something has changed that requires a spline type change.
        /// </summary>
        private void ChangeSplineType()
        {
            // The factory builds a new item from the current function, but only its Function is
            // taken over, so the same GraphFunction object stays in SplinesEditor.Functions with a
            // new spline.
            GraphItemFunction oldFunction = ItemSplineFactory.Create(GraphFunction);
            // The swap comes before EditSpline, so the owning editor works on the converted
            // function.
            GraphFunction.Function = oldFunction.Function;

            // update
            SplinesEditor.EditSpline(GraphFunction);
        }
        #endregion
    }
}
