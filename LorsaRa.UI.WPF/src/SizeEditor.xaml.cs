/*
 * Edits a width and height taken from its DataContext, with per-axis check boxes that mark a
 * component as unconstrained. Two protected two-way properties mirror the context's Width and
 * Height. A change to either, or to the sentinel UnconstrainedSizeComponentValue, reruns
 * OnSizeChanged, which sets the check boxes and refreshes the text boxes. Checking a box writes
 * the sentinel into the matching property and pushes it back through that text box's binding.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using LorsaRa.Common.WPF.Collections;

namespace LorsaRa.UI.WPF
{
    public partial class SizeEditor : UserControl
    {
        #region Dependency properties

        /// <summary>
        /// AllowUnconstrainedSize defaults to false, which keeps both check boxes unchecked and
        /// makes the check handler return at once.
        /// </summary>
        public static readonly DependencyProperty AllowUnconstrainedSizeProperty;
        public static readonly DependencyProperty UnconstrainedSizeComponentValueProperty;
        protected static readonly DependencyProperty SizeWidthProperty;
        protected static readonly DependencyProperty SizeHeightProperty;
        #endregion Dependency properties

        #region Static ctors
        static SizeEditor()
        {
            AllowUnconstrainedSizeProperty = DependencyProperty.Register("AllowUnconstrainedSize", typeof(bool), typeof(SizeEditor));
            UnconstrainedSizeComponentValueProperty = DependencyProperty.Register("UnconstrainedSizeComponentValue", typeof(object), typeof(SizeEditor), new UIPropertyMetadata(new PropertyChangedCallback(OnUnconstrainedSizeComponentValueChanged)));

            // Both are registered with BindsTwoWayByDefault, so the Width and Height bindings set
            // in the constructor write edits back to the context without naming a mode.
            SizeWidthProperty = DependencyProperty.Register("SizeWidth", typeof(object), typeof(SizeEditor), new FrameworkPropertyMetadata((object)null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSizeChanged));
            SizeHeightProperty = DependencyProperty.Register("SizeHeight", typeof(object), typeof(SizeEditor), new FrameworkPropertyMetadata((object)null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSizeChanged));

            // Re-registers DataContext on this type so that bindings to it are two-way by default.
            FrameworkElement.DataContextProperty.AddOwner(typeof(SizeEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        }
        #endregion Static ctors

        #region Constructors

        public SizeEditor()
        {
            // UpdateSourceTrigger.PropertyChanged sends each change of SizeWidth or SizeHeight to
            // the context immediately. The paths resolve against the inherited DataContext.
            Binding bindingWidth = new Binding("Width");
            bindingWidth.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            this.SetBinding(SizeEditor.SizeWidthProperty, bindingWidth);

            Binding bindingHeight = new Binding("Height");
            bindingHeight.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            this.SetBinding(SizeEditor.SizeHeightProperty, bindingHeight);

            InitializeComponent();
            this.Loaded += OnLoaded;
        }

        #endregion Constructors

        #region Public properties

        public bool AllowUnconstrainedSize
        {
            get { return (bool)this.GetValue(SizeEditor.AllowUnconstrainedSizeProperty); }
            set { this.SetValue(SizeEditor.AllowUnconstrainedSizeProperty, value); }
        }

        public object UnconstrainedSizeComponentValue
        {
            get { return this.GetValue(SizeEditor.UnconstrainedSizeComponentValueProperty); }
            set { this.SetValue(SizeEditor.UnconstrainedSizeComponentValueProperty, value); }
        }

        #endregion Public properties

        #region Private properties

        protected object SizeWidth
        {
            get { return this.GetValue(SizeEditor.SizeWidthProperty); }
            set { this.SetValue(SizeEditor.SizeWidthProperty, value); }
        }

        protected object SizeHeight
        {
            get { return this.GetValue(SizeEditor.SizeHeightProperty); }
            set { this.SetValue(SizeEditor.SizeHeightProperty, value); }
        }

        #endregion Private properties

        #region Private event handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Binds each text box's Text to the context's Width or Height through
            // Helper.SetValueBinding once the control is loaded. OnSizeChanged refreshes these
            // bindings only when they exist.
            Helper.SetValueBinding(this._width, TextBox.TextProperty, "Width");
            Helper.SetValueBinding(this._height, TextBox.TextProperty, "Height");
        }

        private static void OnSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SizeEditor editor = d as SizeEditor;
            // A box is checked only when unconstrained sizes are allowed and the value equals the
            // sentinel by Object.Equals. That compares boxed values with their own Equals, so a
            // boxed 0.0 from the context matches a separately boxed 0.0 sentinel.
            editor._unconstrainedWidth.IsChecked = editor.AllowUnconstrainedSize && Object.Equals(editor.SizeWidth, editor.UnconstrainedSizeComponentValue);
            editor._unconstrainedHeight.IsChecked = editor.AllowUnconstrainedSize && Object.Equals(editor.SizeHeight, editor.UnconstrainedSizeComponentValue);

            // update textboxes
            BindingExpression binding = editor._width.GetBindingExpression(TextBox.TextProperty);
            // UpdateTarget rereads the context so the text box shows the new value. A null
            // expression, as before OnLoaded has run, is skipped.
            if (binding != null)
                binding.UpdateTarget();

            binding = editor._height.GetBindingExpression(TextBox.TextProperty);
            if (binding != null)
                binding.UpdateTarget();
        }

        private static void OnUnconstrainedSizeComponentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A new sentinel can change which boxes should be checked, so the same recomputation
            // runs.
            OnSizeChanged(d, e);
        }

        private void OnSizeUpdated(object sender, DataTransferEventArgs args)
        {
            // we need to update target for constrained values
            this.GetBindingExpression(SizeEditor.SizeWidthProperty).UpdateTarget();
            // Rereading both values from the source shows any value the context changed during the
            // transfer.
            this.GetBindingExpression(SizeEditor.SizeHeightProperty).UpdateTarget();

            // also, we need to force DataContext change
            this.DataContext = this.DataContext;
        }

        // handles checking of an unconstrained checkbox - it sets SizeWidth/Height to UnconstrainedSizeComponentValue
        private void OnUnconstrainedSizeComponentChecked(object sender, RoutedEventArgs e)
        {
            // Unchecking does nothing here: only a checked box writes the sentinel, and otherwise
            // expr stays null so no source update happens.
            if (!this.AllowUnconstrainedSize)
                return;

            BindingExpression expr = null;

            if (sender == this._unconstrainedWidth)
            {
                if (this._unconstrainedWidth.IsChecked.Value)
                {
                    this.SizeWidth = this.UnconstrainedSizeComponentValue;
                    expr = _width.GetBindingExpression(TextBox.TextProperty);
                }
            }

            else if (sender == this._unconstrainedHeight)
            {
                if (this._unconstrainedHeight.IsChecked.Value)
                {
                    this.SizeHeight = this.UnconstrainedSizeComponentValue;
                    expr = this._height.GetBindingExpression(TextBox.TextProperty);
                }
            }

            // After the sentinel is written, the matching text box's binding pushes its value to
            // the context.
            if (expr != null)
                expr.UpdateSource();
        }

        #endregion Private event handlers
    }
}
