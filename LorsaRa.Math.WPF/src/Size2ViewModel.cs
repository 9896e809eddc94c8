/*
 * Edits a Size2 through two double DependencyProperties, Width and Height, both tagged in meters.
 * FillValueProperties copies a size into the two fields. When either field changes,
 * SetValuePropertyToValue builds a new Size2 from the changed value and the other dimension of the
 * current Model.
 */
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math.LinearAlgebra;
using static LorsaRa.Common.Qualities.SI.Base;
using LorsaRa.UI.WPF;
using System.Windows;

namespace LorsaRa.Math.WPF
{
    public class Size2ViewModel : StructEditorViewModel<Size2>
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(Size2ViewModel), new PropertyMetadata(OnValuePropertyChanged));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(Size2ViewModel), new PropertyMetadata(OnValuePropertyChanged));
        
        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        
        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return WidthIProperty;
                yield return HeightIProperty;
            }
        }

        protected override void FillValueProperties(Size2 value)
        {
            Width = value.Width;
            Height = value.Height;
        }

        /// <summary>
        /// Only the changed dimension comes from e.NewValue; the other is read from the current
        /// Model. For example, changing Width of 2 × 3 to 5 gives 5 × 3. Any property other than
        /// WidthProperty is taken as the new Height.
        /// </summary>
        protected override void SetValuePropertyToValue(DependencyPropertyChangedEventArgs e)
        {
            Size2 size = Model;
            if (e.Property == WidthProperty)
                Model = new Size2((double)e.NewValue, size.Height);
            else
                Model = new Size2(size.Width, (double)e.NewValue);
        }

        /// <summary>
        /// Display names come from ResourceValue&lt;string&gt; keys rather than fixed text, and
        /// both dimensions carry Meter as their quality.
        /// </summary>
        public static readonly IProperty WidthIProperty = Helper.PropertyOf<Size2ViewModel>("Width")
            .MetadataSetter<Size2ViewModel>(p => p.Width, d => d.WithName(new ResourceValue<string>("Width")).WithQuality(Meter));

        public static readonly IProperty HeightIProperty = Helper.PropertyOf<Size2ViewModel>("Height")
            .MetadataSetter<Size2ViewModel>(p => p.Height, d => d.WithName(new ResourceValue<string>("Height")).WithQuality(Meter));
    }
}
