/*
 * Exposes the two components of a Vector2 as WPF dependency properties so an editor can bind to
 * them, and keeps the Model in step with them. FillValueProperties copies a Vector2 into X1 and
 * X2. SetValuePropertyToValue rebuilds Model from a property-change event. The static constructor
 * labels both components for display.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math.LinearAlgebra;
using static LorsaRa.Common.Qualities.SI;
using LorsaRa.UI.WPF;

namespace LorsaRa.Math.WPF
{
    public class Vector2ViewModel : StructEditorViewModel<Vector2>
    {
        public static readonly DependencyProperty X1Property = DependencyProperty.Register("X1", typeof(double), typeof(Vector2ViewModel),
            new PropertyMetadata(OnValuePropertyChanged));

        public static readonly DependencyProperty X2Property = DependencyProperty.Register("X2", typeof(double), typeof(Vector2ViewModel),
            new PropertyMetadata(OnValuePropertyChanged));

        public static readonly IProperty X1IProperty;

        public static readonly IProperty X2IProperty;

        static Vector2ViewModel()
        {
            IProperty x1 = Helper.PropertyOf<Vector2ViewModel>("X1");
            X1IProperty = x1;
            // The display names X and Y differ from the property names X1 and X2, and both
            // components are tagged with the meter base quality.
            Metadata.Name[x1.Metadata] = "X";
            Metadata.Quality[x1.Metadata] = Base.Meter;

            IProperty x2 = Helper.PropertyOf<Vector2ViewModel>("X2");
            X2IProperty = x2;
            Metadata.Name[x2.Metadata] = "Y";
            Metadata.Quality[x2.Metadata] = Base.Meter;
        }

        public double X1
        {
            get { return (double)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }

        public double X2
        {
            get { return (double)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return X1IProperty;
                yield return X2IProperty;
            }
        }

        /// <summary>
        /// Both assignments go through SetValue, so each one raises the registered change callback.
        /// </summary>
        protected override void FillValueProperties(Vector2 value)
        {
            X1 = value.X1;
            X2 = value.X2;
        }

        protected override void SetValuePropertyToValue(DependencyPropertyChangedEventArgs e)
        {
            // Vector2 is rebuilt whole, keeping the other component from the current Model; any
            // property other than X1Property is treated as X2. With Model (1, 2) and X1 set to 5,
            // Model becomes (5, 2).
            var value = this.Model;
            if (e.Property == X1Property)
                this.Model = new Vector2((double) e.NewValue, value.X2);
            else
                this.Model = new Vector2(value.X1, (double) e.NewValue);
        }
    }
}
