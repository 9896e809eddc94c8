/*
 * Edits a Size3 through three double DependencyProperties, Width, Height and Depth, each tagged in
 * meters. FillValueProperties copies a size into the fields. When one field changes,
 * SetValuePropertyToValue builds a new Size3 that replaces only that dimension and keeps the other
 * two from the current Model.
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
    public class Size3ViewModel : StructEditorViewModel<Size3>
    {
        /// <summary>
        /// Each dimension registers OnValuePropertyChanged as its change callback and starts at 0
        /// until FillValueProperties loads a size.
        /// </summary>
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(Size3ViewModel), new PropertyMetadata(OnValuePropertyChanged));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(Size3ViewModel), new PropertyMetadata(OnValuePropertyChanged));
        public static readonly DependencyProperty DepthProperty = DependencyProperty.Register("Depth", typeof(double), typeof(Size3ViewModel), new PropertyMetadata(OnValuePropertyChanged));

        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double Depth { get { return (double)GetValue(DepthProperty); } set { SetValue(DepthProperty, value); } }
        
        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return WidthIProperty;
                yield return HeightIProperty;
                yield return DepthIProperty;
            }
        }

        protected override void FillValueProperties(Size3 value)
        {
            Width = value.Width;
            Height = value.Height;
            Depth = value.Depth;
        }

        /// <summary>
        /// Copies the current Model and replaces only the dimension named by e.Property. For
        /// example, changing Depth of 1 × 2 × 3 to 4 gives 1 × 2 × 4. Each branch tests its own
        /// property explicitly, so a change to any other property leaves Model as it was.
        /// </summary>
        protected override void SetValuePropertyToValue(DependencyPropertyChangedEventArgs e)
        {
            Size3 size = Model;
            if (e.Property == WidthProperty)
                Model = new Size3((double)e.NewValue, size.Height, size.Depth);
            else if (e.Property == HeightProperty)
                Model = new Size3(size.Width, (double)e.NewValue, size.Depth);
            else if (e.Property == DepthProperty)
                Model = new Size3(size.Width, size.Height, (double)e.NewValue);
        }

        /// <summary>
        /// Display names come from ResourceValue&lt;string&gt; keys, and every dimension carries
        /// Meter as its quality. Each name string matches the one used in the DependencyProperty
        /// registration above.
        /// </summary>
        public static readonly IProperty WidthIProperty = Helper.PropertyOf<Size3ViewModel>("Width")
            .MetadataSetter<Size3ViewModel>(p => p.Width, d => d.WithName(new ResourceValue<string>("Width")).WithQuality(Meter));

        public static readonly IProperty HeightIProperty = Helper.PropertyOf<Size3ViewModel>("Height")
            .MetadataSetter<Size3ViewModel>(p => p.Height, d => d.WithName(new ResourceValue<string>("Height")).WithQuality(Meter));

        public static readonly IProperty DepthIProperty = Helper.PropertyOf<Size3ViewModel>("Depth")
            .MetadataSetter<Size3ViewModel>(p => p.Depth, d => d.WithName(new ResourceValue<string>("Depth")).WithQuality(Meter));
    }
}
