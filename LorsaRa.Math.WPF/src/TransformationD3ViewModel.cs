/*
 * Edits a TransformationD3 through nine separate double dependency properties (offset, scale and
 * angle for each of three axes) so that each can be bound on its own. FillValueProperties splits
 * an incoming value into those properties. Each of them registers OnValuePropertyChanged as its
 * change callback. SetValuePropertyToValue, which receives change event arguments, rebuilds a
 * whole TransformationD3 from all nine and assigns it to Model. A static constructor builds one
 * IProperty for each of the nine, tagging its name, unit quality and display quality, and
 * enumerations expose them all together or by group. Three bool properties flag whether the
 * offset, rotation and scale editors are shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Physics.Qualities;
using static LorsaRa.Common.Qualities.SI;
using Units = LorsaRa.Common.Qualities.Units;
using LorsaRa.UI.WPF;

namespace LorsaRa.Math.WPF
{
   /// <summary>
   /// The base class supplies FillValueProperties and SetValuePropertyToValue as hooks, which are
   /// overridden here for this struct's fields.
   /// </summary>
   public class TransformationD3ViewModel : StructEditorViewModel<TransformationD3>
   {
      #region dependency properties



      #region Offset
      /// <summary>
      /// Every value property gives no default, so a fresh instance reads 0.0 for each until
      /// FillValueProperties runs. This includes the scales, which then describe a zero scale on
      /// every axis.
      /// </summary>
      public static readonly DependencyProperty OffsetX1Property =
         DependencyProperty.Register("OffsetX1",
                                     typeof(double),
                                     typeof(TransformationD3ViewModel),
                                     new PropertyMetadata(OnValuePropertyChanged));

      public static readonly DependencyProperty OffsetX2Property =
         DependencyProperty.Register("OffsetX2",
                                     typeof(double),
                                     typeof(TransformationD3ViewModel),
                                     new PropertyMetadata(OnValuePropertyChanged));

      public static readonly DependencyProperty OffsetX3Property =
         DependencyProperty.Register("OffsetX3",
                                     typeof(double),
                                     typeof(TransformationD3ViewModel),
                                     new PropertyMetadata(OnValuePropertyChanged));

      #endregion



      #region Scale
      public static readonly DependencyProperty ScaleX1Property =
         DependencyProperty.Register("ScaleX1",
                                     typeof(double),
                                     typeof(TransformationD3ViewModel),
                                     new PropertyMetadata(OnValuePropertyChanged));

      public static readonly DependencyProperty ScaleX2Property =
         DependencyProperty.Register("ScaleX2",
                                     typeof(double),
                                     typeof(TransformationD3ViewModel),
                                     new PropertyMetadata(OnValuePropertyChanged));

      public static readonly DependencyProperty ScaleX3Property =
         DependencyProperty.Register("ScaleX3",
                                     typeof(double),
                                     typeof(TransformationD3ViewModel),
                                     new PropertyMetadata(OnValuePropertyChanged));

      #endregion



      #region AngleX
      public static readonly DependencyProperty AngleX1Property =
         DependencyProperty.Register("AngleX1",
                                     typeof(double),
                                     typeof(TransformationD3ViewModel),
                                     new PropertyMetadata(OnValuePropertyChanged));

      public static readonly DependencyProperty AngleX2Property =
         DependencyProperty.Register("AngleX2",
                                     typeof(double),
                                     typeof(TransformationD3ViewModel),
                                     new PropertyMetadata(OnValuePropertyChanged));

      public static readonly DependencyProperty AngleX3Property =
         DependencyProperty.Register("AngleX3",
                                     typeof(double),
                                     typeof(TransformationD3ViewModel),
                                     new PropertyMetadata(OnValuePropertyChanged));

      #endregion



      #region availability properties
      /// <summary>
      /// The editor flags default to true. Unlike the value properties they have no change
      /// callback, so toggling them never rebuilds Model.
      /// </summary>
      public static readonly DependencyProperty ShowOffsetEditorProperty =
         DependencyProperty.Register("ShowOffsetEditor",
                                     typeof (bool),
                                     typeof (TransformationD3ViewModel),
                                     new UIPropertyMetadata(true));

      public static readonly DependencyProperty ShowRotationEditorProperty =
         DependencyProperty.Register("ShowRotationEditor",
                                     typeof (bool),
                                     typeof (TransformationD3ViewModel),
                                     new UIPropertyMetadata(true));

      public static readonly DependencyProperty ShowScaleEditorProperty =
         DependencyProperty.Register("ShowScaleEditor",
                                     typeof (bool),
                                     typeof (TransformationD3ViewModel),
                                     new UIPropertyMetadata(true));

      #endregion

      #endregion

      #region accessors

      public bool ShowOffsetEditor
      {
         get { return (bool) GetValue(ShowOffsetEditorProperty); }
         set { SetValue(ShowOffsetEditorProperty, value); }
      }

      public bool ShowRotationEditor
      {
         get { return (bool) GetValue(ShowRotationEditorProperty); }
         set { SetValue(ShowRotationEditorProperty, value); }
      }

      public bool ShowScaleEditor
      {
         get { return (bool) GetValue(ShowScaleEditorProperty); }
         set { SetValue(ShowScaleEditorProperty, value); }
      }


      public double OffsetX1
      {
         get { return (double) GetValue(OffsetX1Property); }
         set { SetValue(OffsetX1Property, value); }
      }

      public double OffsetX2
      {
         get { return (double) GetValue(OffsetX2Property); }
         set { SetValue(OffsetX2Property, value); }
      }

      public double OffsetX3
      {
         get { return (double) GetValue(OffsetX3Property); }
         set { SetValue(OffsetX3Property, value); }
      }

      public double ScaleX1
      {
         get { return (double) GetValue(ScaleX1Property); }
         set { SetValue(ScaleX1Property, value); }
      }

      public double ScaleX2
      {
         get { return (double) GetValue(ScaleX2Property); }
         set { SetValue(ScaleX2Property, value); }
      }

      public double ScaleX3
      {
         get { return (double) GetValue(ScaleX3Property); }
         set { SetValue(ScaleX3Property, value); }
      }

      public double AngleX1
      {
         get { return (double) GetValue(AngleX1Property); }
         set { SetValue(AngleX1Property, value); }
      }

      public double AngleX2
      {
         get { return (double) GetValue(AngleX2Property); }
         set { SetValue(AngleX2Property, value); }
      }

      public double AngleX3
      {
         get { return (double) GetValue(AngleX3Property); }
         set { SetValue(AngleX3Property, value); }
      }

      /// <summary>
      /// Yields the offsets, then the scales, then the angles, each in X1, X2, X3 order. Being an
      /// iterator, it walks the static fields again on every enumeration rather than returning a
      /// stored list.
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
      /// The three group enumerations yield the same objects as AvailableProperties, split so that
      /// translation, scale and rotation can each be listed from its own three entries.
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

      #endregion


      #region Properties

      /// <summary>
      /// These fields are filled once by the static constructor and shared by all instances. They
      /// describe the properties, not any instance's values.
      /// </summary>
      public static readonly IProperty OffsetX1IProperty;

      public static readonly IProperty OffsetX2IProperty;

      public static readonly IProperty OffsetX3IProperty;



      public static readonly IProperty ScaleX1IProperty;

      public static readonly IProperty ScaleX2IProperty;

      public static readonly IProperty ScaleX3IProperty;



      public static readonly IProperty AngleX1IProperty;

      public static readonly IProperty AngleX2IProperty;

      public static readonly IProperty AngleX3IProperty;

      /// <summary>
      /// Static field initializers run before this body, so the nine DependencyProperty
      /// registrations above already exist when PropertyOf is called with the same names. The
      /// shared local lets each line both store the static field and tag that property's metadata.
      /// </summary>
      static TransformationD3ViewModel()
      {
         IProperty property;

         OffsetX1IProperty = property = Helper.PropertyOf<TransformationD3ViewModel>("OffsetX1", true, false, null);
         // Display names are per axis only, so an offset, a scale and an angle on the same axis
         // all carry the same name, e.g. "X". Only the group they belong to tells them apart.
         Metadata.Name[property.Metadata] = "X";
         Metadata.Quality[property.Metadata] = Base.Meter;

         OffsetX2IProperty = property = Helper.PropertyOf<TransformationD3ViewModel>("OffsetX2", true, false, null);
         Metadata.Name[property.Metadata] = "Y";
         Metadata.Quality[property.Metadata] = Base.Meter;

         OffsetX3IProperty = property = Helper.PropertyOf<TransformationD3ViewModel>("OffsetX3", true, false, null);
         Metadata.Name[property.Metadata] = "Z";
         Metadata.Quality[property.Metadata] = Base.Meter;



         // Scale entries get a name but no quality, unlike the offsets (meters) and the angles
         // (radians).
         ScaleX1IProperty = property = Helper.PropertyOf<TransformationD3ViewModel>("ScaleX1", true, false, null);
         Metadata.Name[property.Metadata] = "X";

         ScaleX2IProperty = property = Helper.PropertyOf<TransformationD3ViewModel>("ScaleX2", true, false, null);
         Metadata.Name[property.Metadata] = "Y";

         ScaleX3IProperty = property = Helper.PropertyOf<TransformationD3ViewModel>("ScaleX3", true, false, null);
         Metadata.Name[property.Metadata] = "Z";



         AngleX1IProperty = property = Helper.PropertyOf<TransformationD3ViewModel>("AngleX1", true, false, null);
         // The stored angle is tagged as radians, while arc degrees are set as its display
         // quality. For example, a stored value of π/2 rad corresponds to 90 arc degrees.
         Metadata.Quality[property.Metadata] = Derived.Radian;
         Metadata.DisplayQuality[property.Metadata] = Units.ArcDegree;
         Metadata.Name[property.Metadata] = "X";

         AngleX2IProperty = property = Helper.PropertyOf<TransformationD3ViewModel>("AngleX2", true, false, null);
         Metadata.Name[property.Metadata] = "Y";
         Metadata.Quality[property.Metadata] = Derived.Radian;
         Metadata.DisplayQuality[property.Metadata] = Units.ArcDegree;

         AngleX3IProperty = property = Helper.PropertyOf<TransformationD3ViewModel>("AngleX3", true, false, null);
         Metadata.Name[property.Metadata] = "Z";
         Metadata.Quality[property.Metadata] = Derived.Radian;
         Metadata.DisplayQuality[property.Metadata] = Units.ArcDegree;
      }

      #endregion

      /// <summary>
      /// Copies each component of the incoming value into its dependency property, first the
      /// offsets, then the scales, then the angles. Each assignment that changes a stored value
      /// raises the registered change callback, so filling one value can raise up to nine
      /// callbacks.
      /// </summary>
      protected override void FillValueProperties(TransformationD3 value)
      {
         OffsetX1 = value.Offset.X1;
         OffsetX2 = value.Offset.X2;
         OffsetX3 = value.Offset.X3;

         ScaleX1 = value.Scale.X1;
         ScaleX2 = value.Scale.X2;
         ScaleX3 = value.Scale.X3;

         AngleX1 = value.AngleX1;
         AngleX2 = value.AngleX2;
         AngleX3 = value.AngleX3;
      }

      /// <summary>
      /// The event arguments are not read. The value is rebuilt from all nine current properties,
      /// so whichever one changed, the result holds the latest state of every axis.
      /// </summary>
      protected override void SetValuePropertyToValue(DependencyPropertyChangedEventArgs e)
      {
         // For example, OffsetX1..3 = 1, 2, 3 and ScaleX1..3 = 1, 1, 1 give Offset (1, 2, 3) and
         // Scale (1, 1, 1). AngleX1..3 are copied across unchanged.
         TransformationD3 newValue = new TransformationD3 {Offset = new Vector3(OffsetX1, OffsetX2, OffsetX3), Scale = new Vector3(ScaleX1, ScaleX2, ScaleX3), AngleX1 = AngleX1, AngleX2 = AngleX2, AngleX3 = AngleX3};

         // Model receives a freshly built value on every call; nothing in the earlier Model is
         // edited in place.
         Model = newValue;
      }
   }
}
