/*
 * Edits a Vector3 through three double DependencyProperties, X1, X2 and X3, shown as X, Y and Z in
 * meters. FillValueProperties copies the vector's components into the fields. When one field
 * changes, SetValuePropertyToValue builds a new Vector3 in which only that component is replaced
 * and the others come from the current Model.
 */
using System.Collections.Generic;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.UI.WPF;
using System.Windows;
using static LorsaRa.Common.Qualities.SI.Base;
using LorsaRa.Common;

namespace LorsaRa.Math.WPF
{
    public class Vector3ViewModel : StructEditorViewModel<Vector3>
    {
        /// <summary>
        /// Each component registers OnValuePropertyChanged as its change callback and starts at 0
        /// until FillValueProperties loads a vector.
        /// </summary>
        public static readonly DependencyProperty X1Property = DependencyProperty.Register("X1", typeof(double), typeof(Vector3ViewModel), new PropertyMetadata(OnValuePropertyChanged));
        public static readonly DependencyProperty X2Property = DependencyProperty.Register("X2", typeof(double), typeof(Vector3ViewModel), new PropertyMetadata(OnValuePropertyChanged));
        public static readonly DependencyProperty X3Property = DependencyProperty.Register("X3", typeof(double), typeof(Vector3ViewModel), new PropertyMetadata(OnValuePropertyChanged));

        public double X1 { get { return (double)GetValue(X1Property); } set { SetValue(X1Property, value); } }
        public double X2 { get { return (double)GetValue(X2Property); } set { SetValue(X2Property, value); } }
        public double X3 { get { return (double)GetValue(X3Property); } set { SetValue(X3Property, value); } }
       
        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return X1IProperty;
                yield return X2IProperty;
                yield return X3IProperty;
            }
        }

        protected override void FillValueProperties(Vector3 value)
        {
            X1 = value.X1;
            X2 = value.X2;
            X3 = value.X3;
        }

        /// <summary>
        /// Rebuilds the vector from the current Model with only the changed component replaced. For
        /// example, for a Model of (1, 2, 3) with X2 changed to 5, the result is (1, 5, 3). Any
        /// property other than X1Property or X2Property is written into the third component.
        /// </summary>
        protected override void SetValuePropertyToValue(DependencyPropertyChangedEventArgs e)
        {
            Vector3 valueX = Model;
            if (e.Property == X1Property)
                Model = new Vector3((double)e.NewValue, valueX.X2, valueX.X3);
            else if (e.Property == X2Property)
                Model = new Vector3(valueX.X1, (double)e.NewValue, valueX.X3);
            else
                Model = new Vector3(valueX.X1, valueX.X2, (double)e.NewValue);
        }

        /// <summary>
        /// Each descriptor uses the same name string as its DependencyProperty registration. The
        /// descriptors map X1, X2 and X3 to the display names X, Y and Z and tag every component
        /// with Meter.
        /// </summary>
        public static readonly IProperty X1IProperty = Helper.PropertyOf<Vector3ViewModel>("X1")
            .MetadataSetter<Vector3ViewModel>(p => p.X1, d => d.WithName("X").WithQuality(Meter));

        public static readonly IProperty X2IProperty = Helper.PropertyOf<Vector3ViewModel>("X2")
            .MetadataSetter<Vector3ViewModel>(p => p.X2, d => d.WithName("Y").WithQuality(Meter));

        public static readonly IProperty X3IProperty = Helper.PropertyOf<Vector3ViewModel>("X3")
            .MetadataSetter<Vector3ViewModel>(p => p.X3, d => d.WithName("Z").WithQuality(Meter));
    }
}
