/*
 * Edits a MatrixD3 transform through nine numeric fields (an offset, a per-axis scale and three
 * rotation angles) plus three flags that show or hide each group. FillValueProperties splits an
 * incoming matrix into those fields by decomposing it and turning the rotation quaternion into
 * Euler angles. SetValuePropertyToValue goes the other way and rebuilds the whole matrix from all
 * nine fields, whichever one changed. Each numeric field is a DependencyProperty with
 * OnValuePropertyChanged as its change callback. The static IProperty descriptors at the end give
 * each field a display name and unit, and they are grouped into lists for the offset, scale and
 * rotation editors.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.UI.WPF;
using System.Windows;
using static LorsaRa.Common.Qualities.Units;
using static LorsaRa.Common.Qualities.SI.Derived;
using LorsaRa.Math.GeometricAlgebra;

namespace LorsaRa.Math.WPF
{
    public class MatrixD3ViewModel : StructEditorViewModel<MatrixD3>
    {
        /// <summary>
        /// Every numeric field here registers OnValuePropertyChanged as its change callback.
        /// Because no default is given, each starts at 0, the default of double, until
        /// FillValueProperties writes it.
        /// </summary>
        public static readonly DependencyProperty OffsetX1Property = DependencyProperty.Register("OffsetX1", typeof(double), typeof(MatrixD3ViewModel), new PropertyMetadata(OnValuePropertyChanged));
        public static readonly DependencyProperty OffsetX2Property = DependencyProperty.Register("OffsetX2", typeof(double), typeof(MatrixD3ViewModel), new PropertyMetadata(OnValuePropertyChanged));
        public static readonly DependencyProperty OffsetX3Property = DependencyProperty.Register("OffsetX3", typeof(double), typeof(MatrixD3ViewModel), new PropertyMetadata(OnValuePropertyChanged));

        public static readonly DependencyProperty ScaleX1Property = DependencyProperty.Register("ScaleX1", typeof(double), typeof(MatrixD3ViewModel), new PropertyMetadata(OnValuePropertyChanged));
        public static readonly DependencyProperty ScaleX2Property = DependencyProperty.Register("ScaleX2", typeof(double), typeof(MatrixD3ViewModel), new PropertyMetadata(OnValuePropertyChanged));
        public static readonly DependencyProperty ScaleX3Property = DependencyProperty.Register("ScaleX3", typeof(double), typeof(MatrixD3ViewModel), new PropertyMetadata(OnValuePropertyChanged));

        /// <summary>
        /// Angles are held in radians. Their IProperty descriptors below mark them as Radian and
        /// ask for display in arc degrees, so a stored value of π/2 is shown as 90.
        /// </summary>
        public static readonly DependencyProperty AngleX1Property = DependencyProperty.Register("AngleX1", typeof(double), typeof(MatrixD3ViewModel), new PropertyMetadata(OnValuePropertyChanged));
        public static readonly DependencyProperty AngleX2Property = DependencyProperty.Register("AngleX2", typeof(double), typeof(MatrixD3ViewModel), new PropertyMetadata(OnValuePropertyChanged));
        public static readonly DependencyProperty AngleX3Property = DependencyProperty.Register("AngleX3", typeof(double), typeof(MatrixD3ViewModel), new PropertyMetadata(OnValuePropertyChanged));

        /// <summary>
        /// The three visibility flags default to true and have no change callback, so toggling them
        /// never rebuilds the matrix.
        /// </summary>
        public static readonly DependencyProperty ShowOffsetEditorProperty = DependencyProperty.Register("ShowOffsetEditor", typeof(bool), typeof(MatrixD3ViewModel), new UIPropertyMetadata(true));
        public static readonly DependencyProperty ShowRotationEditorProperty = DependencyProperty.Register("ShowRotationEditor", typeof(bool), typeof(MatrixD3ViewModel), new UIPropertyMetadata(true));
        public static readonly DependencyProperty ShowScaleEditorProperty = DependencyProperty.Register("ShowScaleEditor", typeof(bool), typeof(MatrixD3ViewModel), new UIPropertyMetadata(true));

        public bool ShowOffsetEditor
        {
            get { return (bool)GetValue(ShowOffsetEditorProperty); }
            set { SetValue(ShowOffsetEditorProperty, value); }
        }

        public bool ShowRotationEditor
        {
            get { return (bool)GetValue(ShowRotationEditorProperty); }
            set { SetValue(ShowRotationEditorProperty, value); }
        }

        public bool ShowScaleEditor
        {
            get { return (bool)GetValue(ShowScaleEditorProperty); }
            set { SetValue(ShowScaleEditorProperty, value); }
        }

        public double OffsetX1 { get { return (double)GetValue(OffsetX1Property); } set { SetValue(OffsetX1Property, value); } }
        public double OffsetX2 { get { return (double)GetValue(OffsetX2Property); } set { SetValue(OffsetX2Property, value); } }
        public double OffsetX3 { get { return (double)GetValue(OffsetX3Property); } set { SetValue(OffsetX3Property, value); } }

        public double ScaleX1 { get { return (double)GetValue(ScaleX1Property); } set { SetValue(ScaleX1Property, value); } }
        public double ScaleX2 { get { return (double)GetValue(ScaleX2Property); } set { SetValue(ScaleX2Property, value); } }
        public double ScaleX3 { get { return (double)GetValue(ScaleX3Property); } set { SetValue(ScaleX3Property, value); } }

        public double AngleX1 { get { return (double)GetValue(AngleX1Property); } set { SetValue(AngleX1Property, value); } }
        public double AngleX2 { get { return (double)GetValue(AngleX2Property); } set { SetValue(AngleX2Property, value); } }
        public double AngleX3 { get { return (double)GetValue(AngleX3Property); } set { SetValue(AngleX3Property, value); } }

        /// <summary>
        /// Yields all nine descriptors in the order offset, scale, angle. The three group lists
        /// below split this same set of instances.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return OffsetX1IProperty;
                yield return OffsetX2IProperty;
                yield return OffsetX3IProperty;
                yield return ScaleX1IProperty;
                yield return ScaleX2IProperty;
                yield return ScaleX3IProperty;
                yield return AngleX1IProperty;
                yield return AngleX2IProperty;
                yield return AngleX3IProperty;
            }
        }

        /// <summary>
        /// Lets a view bind each editor section to its own three fields. It yields the same
        /// descriptor instances that AvailableProperties yields.
        /// </summary>
        public IEnumerable<IProperty> TranslationProperties
        {
            get
            {
                yield return OffsetX1IProperty;
                yield return OffsetX2IProperty;
                yield return OffsetX3IProperty;
            }
        }

        public IEnumerable<IProperty> ScaleProperties
        {
            get
            {
                yield return ScaleX1IProperty;
                yield return ScaleX2IProperty;
                yield return ScaleX3IProperty;
            }
        }
        
        public IEnumerable<IProperty> AngleProperties
        {
            get
            {
                yield return AngleX1IProperty;
                yield return AngleX2IProperty;
                yield return AngleX3IProperty;
            }
        }

        /// <summary>
        /// Runs in the opposite direction from SetValuePropertyToValue: the matrix is split into
        /// rotation, scale and offset, and each part is written to its three fields.
        /// </summary>
        protected override void FillValueProperties(MatrixD3 value)
        {
            Quaternion rotation;
            Vector3 scale;
            Vector3 offset;
            // A zero matrix has no rotation to recover, so it is shown as the neutral transform
            // instead: offsets 0, 0, 0, scales 1, 1, 1 and the angles of the identity rotation.
            // Editing any field afterwards rebuilds a matrix from those neutral values rather than
            // from the zero matrix.
            if (value.IsZero)
            {
                rotation = Quaternion.Identity;
                scale = Vector3.One;
                offset = Vector3.Zero;
            }
            else
                value.Decompose( out rotation, out scale, out offset );

            OffsetX1 = offset.X1;
            OffsetX2 = offset.X2;
            OffsetX3 = offset.X3;

            ScaleX1 = scale.X1;
            ScaleX2 = scale.X2;
            ScaleX3 = scale.X3;

            // The Euler angles come back in x, y, z order and go to AngleX1 to AngleX3. These are
            // the same fields that SetValuePropertyToValue rotates about E1, E2 and E3.
            double x, y, z;
            rotation.ToEulerAngels(out x, out y, out z);
            AngleX1 = x;
            AngleX2 = y;
            AngleX3 = z;
        }

        /// <summary>
        /// Ignores which field e names and rebuilds the whole matrix from all nine current field
        /// values, so the result does not depend on the order in which fields were edited.
        /// </summary>
        protected override void SetValuePropertyToValue(DependencyPropertyChangedEventArgs e)
        {
            // Starts from identity, rotates about E1, E2 and E3 in that order, then scales, then
            // appends the translation. Rotations about different axes do not commute: with AngleX1
            // = AngleX2 = π/2, rotating about E2 before E1 gives a different matrix. Reordering
            // these calls therefore changes the result for the same angles.
            MatrixD3 newValue = MatrixD3.Identity;
            newValue.Rotate(Vector3.E1, AngleX1);
            newValue.Rotate(Vector3.E2, AngleX2);
            newValue.Rotate(Vector3.E3, AngleX3);
            newValue.Scale(new Vector3(ScaleX1, ScaleX2, ScaleX3));
            newValue.Append(MatrixD3.Translation(OffsetX1, OffsetX2, OffsetX3));

            Model = newValue;
        }

        /// <summary>
        /// Each descriptor is built from the same name string that the matching DependencyProperty
        /// was registered with, and its lambda reads the matching CLR property. The display name is
        /// only the axis letter, so the offset, scale and angle groups all show X, Y and Z and are
        /// told apart only by the list they appear in. Offset descriptors set no unit quality.
        /// </summary>
        public static readonly IProperty OffsetX1IProperty
            = Helper.PropertyOf<MatrixD3ViewModel>("OffsetX1")
                .MetadataSetter<MatrixD3ViewModel>(p => p.OffsetX1, d => d.WithName("X"));

        public static readonly IProperty OffsetX2IProperty
            = Helper.PropertyOf<MatrixD3ViewModel>("OffsetX2")
                .MetadataSetter<MatrixD3ViewModel>(p => p.OffsetX2, d => d.WithName("Y"));

        public static readonly IProperty OffsetX3IProperty
            = Helper.PropertyOf<MatrixD3ViewModel>("OffsetX3")
                .MetadataSetter<MatrixD3ViewModel>(p => p.OffsetX3, d => d.WithName("Z"));

        /// <summary>
        /// Scale descriptors set only a name and no unit quality, so scale factors are edited as
        /// plain numbers.
        /// </summary>
        public static readonly IProperty ScaleX1IProperty
            = Helper.PropertyOf<MatrixD3ViewModel>("ScaleX1")
                .MetadataSetter<MatrixD3ViewModel>(p => p.ScaleX1, d => d.WithName("X"));

        public static readonly IProperty ScaleX2IProperty
            = Helper.PropertyOf<MatrixD3ViewModel>("ScaleX2")
                .MetadataSetter<MatrixD3ViewModel>(p => p.ScaleX2, d => d.WithName("Y"));

        public static readonly IProperty ScaleX3IProperty
            = Helper.PropertyOf<MatrixD3ViewModel>("ScaleX3")
                .MetadataSetter<MatrixD3ViewModel>(p => p.ScaleX3, d => d.WithName("Z"));
        
        /// <summary>
        /// Angle descriptors add Radian as the stored quality and ArcDegree as the display quality.
        /// This matches the values that FillValueProperties writes and SetValuePropertyToValue
        /// passes to Rotate.
        /// </summary>
        public static readonly IProperty AngleX1IProperty
            = Helper.PropertyOf<MatrixD3ViewModel>("AngleX1")
                .MetadataSetter<MatrixD3ViewModel>(q => q.AngleX1, d => d.WithName("X").WithQuality(Radian).WithDisplayQuality(ArcDegree));

        public static readonly IProperty AngleX2IProperty
            = Helper.PropertyOf<MatrixD3ViewModel>("AngleX2")
                .MetadataSetter<MatrixD3ViewModel>(q => q.AngleX2, d => d.WithName("Y").WithQuality(Radian).WithDisplayQuality(ArcDegree));

        public static readonly IProperty AngleX3IProperty
            = Helper.PropertyOf<MatrixD3ViewModel>("AngleX3")
                .MetadataSetter<MatrixD3ViewModel>(q => q.AngleX3, d => d.WithName("Z").WithQuality(Radian).WithDisplayQuality(ArcDegree));
    }
}
