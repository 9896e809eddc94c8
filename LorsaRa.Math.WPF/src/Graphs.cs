using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;  
using System.Windows.Markup;
using System.Windows.Media;        
using System.Windows.Controls;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.Functions.Interpolations;

namespace LorsaRa.Math.WPF
{
    /// <summary>
    /// Represents a carthesian graph.
    /// </summary>
    [ContentProperty("CanvasesList")]
    public class Graphs : Grid, IWeakEventListener
    {
        #region Fields

        /// <summary>
        /// Defines the "BindAxesToFirstCanvas"-Property.
        /// </summary>
        public static readonly DependencyProperty BindAxesToFirstCanvasProperty = DependencyProperty.RegisterAttached("BindAxesToFirstCanvas", typeof(bool), typeof(Graphs), new UIPropertyMetadata(true, OnBindAxesToFirstCanvasChanged));

        /// <summary>
        /// Defines the "CanvasMargin"-Property.
        /// </summary>
        public static readonly DependencyProperty CanvasMarginProperty;
        /// <summary>
        /// Defines the "CanvasMargin"-Property (private).
        /// </summary>
        private static readonly DependencyPropertyKey CanvasMarginPropertyKey = DependencyProperty.RegisterReadOnly("CanvasMargin", typeof(Thickness), typeof(Graphs), new UIPropertyMetadata(default(Thickness), OnCanvasMarginChanged));

        /// <summary>
        /// Canvases[0] is the axis reference that every later canvas can bind to.
        /// </summary>
        private NotifyChangeList<GraphCanvas> _canvases;
        private GraphCanvas _foregroundCanvas;
        private int _foregroundCanvasZIndex;

        #endregion        
        #region Constructors and Destructor

        /// <summary>
        /// Initializes the type <see cref="Graphs"/>.
        /// </summary>
        static Graphs()
        {
            // The public property comes from the private key, so only the internal CanvasMargin
            // setter can change the value.
            CanvasMarginProperty = CanvasMarginPropertyKey.DependencyProperty;
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public Graphs()
        {
            // initialize
            Background = Brushes.Transparent;
            _canvases = new NotifyChangeList<GraphCanvas>(false);
            // The default canvases are added before the handler is subscribed, so adding them does
            // not run OnCanvasesCollectionChanged. The call to SynchronizeCanvases below adds them
            // to Children once. This virtual call runs before any derived constructor body.
            CreateCanvases();

            _canvases.CollectionChanged += OnCanvasesCollectionChanged;

            // bind axes of the default canvases
            ApplyBindAxesToFirstCanvas();

            // synchronize canvases
            SynchronizeCanvases();
        }

        #endregion 
        #region Public Instance Events 

        /// <summary>
        /// Raised if the canvas margin has changed.
        /// </summary>
        public event EventHandler CanvasMarginChanged;

        #endregion 
        #region Public Instance Properties

        /// <summary>
        /// Gets canvases.
        /// </summary>
        public IList<GraphCanvas> Canvases
        {
            get
            {
                return _canvases;
            }
        }

        /// <summary>
        /// Gets canvases.
        /// </summary>
        /// <remarks>this property is required to be accessed from XAML since you are not able to directly access list objects.</remarks>
        public System.Collections.IList CanvasesList
        {
            get
            {
                // This is the same instance as Canvases, so items added from XAML also raise
                // CollectionChanged.
                return _canvases;
            }
        }

        /// <summary>
        /// Gets the drawing area.
        /// </summary>
        public Thickness CanvasMargin
        {
            get
            {
                return (Thickness)GetValue(CanvasMarginProperty);
            }
            // SetValue with the key is the only way to change a read-only dependency property.
            internal set
            {
                SetValue(CanvasMarginPropertyKey, value);
            }
        }
        #endregion 
        #region Public Class Methods

        /// <summary>
        /// Returns the state of the "BindAxesToFirstCanvasProperty".
        /// </summary>
        public static bool GetBindAxesToFirstCanvas(DependencyObject obj)
        {
            return (bool)obj.GetValue(BindAxesToFirstCanvasProperty);
        }

        /// <summary>
        /// Sets the state of the "BindAxesToFirstCanvasProperty".
        /// </summary>
        public static void SetBindAxesToFirstCanvas(DependencyObject obj, bool value)
        {
            obj.SetValue(BindAxesToFirstCanvasProperty, value);
        }
        #endregion
        #region Public Instance Methods

        /// <summary>
        /// Brings specified canvas to front. 
        /// </summary>
        /// <remarks>
        /// Use this for Drag&amp;Drop operations.
        /// </remarks>
        public void BringToForeground(GraphCanvas canvas)
        {
            // The previous foreground canvas is restored first, so at most one canvas holds
            // int.MaxValue.
            if (_foregroundCanvas != null)
            {
                // restore original z index
                SetZIndex(_foregroundCanvas, _foregroundCanvasZIndex);
            }

            _foregroundCanvas = canvas;

            // Passing null only restores the previous canvas and leaves no foreground canvas.
            if (canvas == null)
            {
                return;
            }

            // Only the owner's z-index is saved, so on restore its sub canvases take that value,
            // not their own earlier ones.
            _foregroundCanvasZIndex = Panel.GetZIndex(canvas);

            // set max z-index
            SetZIndex(canvas, int.MaxValue);
        }

        /// <summary>
        /// Creates items for canvases.
        /// </summary>
        public void CreateCanvasesItems()
        {
            foreach (GraphCanvas canvas in Canvases)
            {
                canvas.CreateItems();
            }
        }
        #endregion
        #region IWeakEventListener

        /// <summary>
        /// Gets a value indicating whether the event is handled.
        /// </summary>
        /// <param name="managerType">The managerType.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            DoReceiveWeakEvent(managerType, sender, e);
            // The event is always reported as handled, whatever DoReceiveWeakEvent returns.
            return true;
        }
        #endregion
        #region ProtectedInstance Properties

        /// <summary>
        /// Gets children.
        /// </summary>
        /// <remarks>
        /// Access to children collection is restricted.
        /// </remarks>
        protected new UIElementCollection Children
        {
            get
            {
                // Children is rebuilt from Canvases by SynchronizeCanvases, so anything added here
                // directly is dropped on the next sync.
                return base.Children;
            }
        }
        #endregion
        #region Protected Instance Methods

        /// <summary>
        /// Creates the canvases required by this instance.
        /// </summary>
        protected virtual void CreateCanvases()
        {
            // create graph axes
            Canvases.Add(new GraphCanvasGrid());
            // The grid comes first, so it becomes the axis reference for later canvases. At equal
            // z-index the axes, added later, draw above it.
            Canvases.Add(new GraphCanvasAxes());
        }

        /// <summary>
        /// Called if the canvas margin has changed.
        /// </summary>
        protected virtual void OnCanvasMarginChanged()
        {
            if (CanvasMarginChanged != null)
            {
                CanvasMarginChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called just before processing the event.
        /// </summary>
        /// <param name="managerType">The managerType.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        protected virtual bool DoReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            return false;
        }
        #endregion
        #region Event Handling

        /// <summary>
        /// Called if "BindAxesToFirstCanvasProperty" has changed.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The e.</param>
        private static void OnBindAxesToFirstCanvasChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The attached property can be set on any object, but only a GraphCanvas reacts.
            GraphCanvas canvas = d as GraphCanvas;

            if (canvas == null)
            {
                return;
            }

            // Canvases are children of the Graphs panel, so Parent is null until the canvas has
            // been added.
            Graphs parent = canvas.Parent as Graphs;
            if (parent != null)
            {
                parent.ApplyBindAxesToFirstCanvas(canvas);
            }
        }

        /// <summary>
        /// Called if "CanvasMarginProperty" has changed.
        /// </summary>
        private static void OnCanvasMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Graphs).OnCanvasMarginChanged();
        }

        /// <summary>
        /// Called if canvases has changed.
        /// </summary>
        private void OnCanvasesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A Reset or a Replace with no new items is treated as removing every canvas. The
            // return skips the rebinding and sync for this event.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset ||
                e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                if (LorsaRa.Common.Collections.Helper.IsNullOrEmpty(e.NewItems))
                {
                    // all items were removed
                    if (Canvases.Count > 0)
                    {
                        Canvases.Clear();
                        return;
                    }
                }
            }

            // Every canvas is rebound on each change, so a new first canvas becomes the reference
            // for all others.
            ApplyBindAxesToFirstCanvas();

            // With no canvases the margin is reset to zero. Otherwise it is left unchanged here.
            if (Canvases.Count == 0)
            {
                // no items .. no margin
                CanvasMargin = default(Thickness);
            }                                 

            // synchronize canvases
            SynchronizeCanvases();
        }
        #endregion
        #region Helper

        /// <summary>
        /// Synchronizes canvases of this control and its available parts.
        /// </summary>
        private void SynchronizeCanvases()
        {
            // clear
            Children.Clear();

            // add canvases
            foreach (GraphCanvas canvas in Canvases)
            {
                // Each canvas is followed by its sub canvases, depth first. At equal z-index they
                // draw above their owner and below later canvases.
                Children.Add(canvas);
                AddSubCanvases(canvas);
            }          
        }

        /// <summary>
        /// Adds sub canvases of canvas.
        /// </summary>
        private void AddSubCanvases(GraphCanvas canvas)
        {
            // A null SubCanvases means the canvas has no sub canvases.
            GraphCanvas[] subs = canvas.SubCanvases;
            if (subs != null)
            {
                foreach (GraphCanvas sub in subs)
                {
                    Children.Add(sub);
                    AddSubCanvases(sub);
                }
            }
        }

        /// <summary>
        /// Applies the state of the "BindAxesToFirstCanvas"-Property to every canvas but the first.
        /// </summary>
        private void ApplyBindAxesToFirstCanvas()
        {
            // Index 0 is skipped because it never binds to itself.
            for (int i = 1; i < Canvases.Count; i++)
            {
                ApplyBindAxesToFirstCanvas(Canvases[i]);
            }
        }

        /// <summary>
        /// Applies the state of the "BindAxesToFirstCanvas"-Property to specified canvas.
        /// </summary>
        private void ApplyBindAxesToFirstCanvas(GraphCanvas canvas)
        {
            // With no canvases, or for the first canvas itself, there is nothing to bind to.
            if (Canvases.Count == 0 || Canvases[0] == canvas)
            {
                return;
            }

            bool bindAxesToFirstCanvas = GetBindAxesToFirstCanvas(canvas);
            // When the property is false, passing null unbinds the axes.
            canvas.BindAxes(bindAxesToFirstCanvas ? Canvases[0] : null);
        }

        /// <summary>
        /// Sets the ZIndex of specified canvas and its sub canvases.
        /// </summary>
        private void SetZIndex(GraphCanvas canvas, int zIndex)
        {
            // Sub canvases get the same z-index, so they stay layered together with their owner.
            Panel.SetZIndex(canvas, zIndex);

            GraphCanvas[] subs = canvas.SubCanvases;
            if (subs != null)
            {
                foreach (GraphCanvas sub in subs)
                {
                    SetZIndex(sub, zIndex);
                }
            }
        }
        #endregion
    }
}
