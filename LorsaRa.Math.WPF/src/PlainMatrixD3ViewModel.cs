/*
 * Presents a MatrixD3 value as sixteen separately editable double dependency properties, one per
 * entry M11 through M44, for a WPF editor built on StructEditorViewModel. FillValueProperties
 * spreads an incoming matrix across those properties, and SetValuePropertyToValue reads all
 * sixteen back, assembles a new MatrixD3 and stores it in Model. Each property is registered with
 * OnValuePropertyChanged as its change callback, so every assignment that changes a property's
 * value passes through that callback. AvailableProperties exposes the matching static IProperty
 * descriptors in row-major order.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.UI.WPF;

namespace LorsaRa.Math.WPF
{
  /// <summary>
  /// Editor view model whose editable state is the sixteen dependency properties below; Model
  /// receives the assembled MatrixD3 whenever SetValuePropertyToValue runs.
  /// </summary>
  public class PlainMatrixD3ViewModel : StructEditorViewModel<MatrixD3>
  {
    #region constructors and destructors
    #endregion
    #region properties
    #region properties of original type
    #region M11Property
    /// <summary>
    /// Registers the dependency property backing M11Property. The default must stay the double
    /// literal 0.0d: WPF rejects a default whose type differs from the registered typeof(double),
    /// so an int 0 here would make the static initializer throw and the type fail to load. The name
    /// string has to match both the CLR wrapper's name and the string given to Helper.PropertyOf
    /// for M11IProperty, and the compiler checks none of them.
    /// </summary>
    public static readonly System.Windows.DependencyProperty M11PropertyProperty
      = System.Windows.DependencyProperty.Register("M11Property",
                   typeof(double),
                   typeof(PlainMatrixD3ViewModel),
                   new System.Windows.PropertyMetadata(0.0d,
                   OnValuePropertyChanged));

    /// <summary>
    /// Only a CLR wrapper. WPF bindings and styles call GetValue and SetValue directly, so logic
    /// added to this getter or setter would be skipped for them; reactions to changes belong in the
    /// registered callback.
    /// </summary>
    public double M11Property
    {
      // GetValue returns object, and the unbox to double cannot fail because the property is
      // registered as double with a double default.
      get { return (double)GetValue(PlainMatrixD3ViewModel.M11PropertyProperty); }
      // Assigning the value the property already holds raises no callback, while a different value
      // does. For example, setting 0.0 on a fresh instance is silent, but setting 1.5 fires
      // OnValuePropertyChanged.
      set { SetValue(PlainMatrixD3ViewModel.M11PropertyProperty, value); }
    }
    #endregion
    #region M12Property
    /// <summary>
    /// Same pattern as M11. FillValueProperties feeds it from MatrixD3.M12, and
    /// SetValuePropertyToValue writes it back to that field.
    /// </summary>
    public static readonly System.Windows.DependencyProperty M12PropertyProperty
      = System.Windows.DependencyProperty.Register("M12Property",
                   typeof(double),
                   typeof(PlainMatrixD3ViewModel),
                   new System.Windows.PropertyMetadata(0.0d,
                   OnValuePropertyChanged));

    public double M12Property
    {
      get { return (double)GetValue(PlainMatrixD3ViewModel.M12PropertyProperty); }
      set { SetValue(PlainMatrixD3ViewModel.M12PropertyProperty, value); }
    }
    #endregion
    #region M13Property
    /// <summary>
    /// Same registration pattern, paired with MatrixD3.M13.
    /// </summary>
    public static readonly System.Windows.DependencyProperty M13PropertyProperty
      = System.Windows.DependencyProperty.Register("M13Property",
                   typeof(double),
                   typeof(PlainMatrixD3ViewModel),
                   new System.Windows.PropertyMetadata(0.0d,
                   OnValuePropertyChanged));

    public double M13Property
    {
      get { return (double)GetValue(PlainMatrixD3ViewModel.M13PropertyProperty); }
      set { SetValue(PlainMatrixD3ViewModel.M13PropertyProperty, value); }
    }
    #endregion
    #region M14Property
    /// <summary>
    /// Closes the first row, paired with MatrixD3.M14; its default is 0.0 like every other entry.
    /// </summary>
    public static readonly System.Windows.DependencyProperty M14PropertyProperty
      = System.Windows.DependencyProperty.Register("M14Property",
                   typeof(double),
                   typeof(PlainMatrixD3ViewModel),
                   new System.Windows.PropertyMetadata(0.0d,
                   OnValuePropertyChanged));

    public double M14Property
    {
      get { return (double)GetValue(PlainMatrixD3ViewModel.M14PropertyProperty); }
      set { SetValue(PlainMatrixD3ViewModel.M14PropertyProperty, value); }
    }
    #endregion
    #region M21Property
    /// <summary>
    /// First entry of the second row, paired with MatrixD3.M21.
    /// </summary>
    public static readonly System.Windows.DependencyProperty M21PropertyProperty
      = System.Windows.DependencyProperty.Register("M21Property",
                   typeof(double),
                   typeof(PlainMatrixD3ViewModel),
                   new System.Windows.PropertyMetadata(0.0d,
                   OnValuePropertyChanged));

    public double M21Property
    {
      get { return (double)GetValue(PlainMatrixD3ViewModel.M21PropertyProperty); }
      set { SetValue(PlainMatrixD3ViewModel.M21PropertyProperty, value); }
    }
    #endregion
    #region M22Property
    public static readonly System.Windows.DependencyProperty M22PropertyProperty
      = System.Windows.DependencyProperty.Register("M22Property",
                   typeof(double),
                   typeof(PlainMatrixD3ViewModel),
                   new System.Windows.PropertyMetadata(0.0d,
                   OnValuePropertyChanged));

    public double M22Property
    {
      get { return (double)GetValue(PlainMatrixD3ViewModel.M22PropertyProperty); }
      set { SetValue(PlainMatrixD3ViewModel.M22PropertyProperty, value); }
    }
    #endregion
    #region M23Property
    /// <summary>
    /// Paired with MatrixD3.M23; it shares the single OnValuePropertyChanged callback with the
    /// other fifteen properties.
    /// </summary>
    public static readonly System.Windows.DependencyProperty M23PropertyProperty
      = System.Windows.DependencyProperty.Register("M23Property",
                   typeof(double),
                   typeof(PlainMatrixD3ViewModel),
                   new System.Windows.PropertyMetadata(0.0d,
                   OnValuePropertyChanged));

    public double M23Property
    {
      get { return (double)GetValue(PlainMatrixD3ViewModel.M23PropertyProperty); }
      set { SetValue(PlainMatrixD3ViewModel.M23PropertyProperty, value); }
    }
    #endregion
    #region M24Property
    public static readonly System.Windows.DependencyProperty M24PropertyProperty
      = System.Windows.DependencyProperty.Register("M24Property",
                   typeof(double),
                   typeof(PlainMatrixD3ViewModel),
                   new System.Windows.PropertyMetadata(0.0d,
                   OnValuePropertyChanged));

    public double M24Property
    {
      get { return (double)GetValue(PlainMatrixD3ViewModel.M24PropertyProperty); }
      set { SetValue(PlainMatrixD3ViewModel.M24PropertyProperty, value); }
    }
    #endregion
    #region M31Property
    public static readonly System.Windows.DependencyProperty M31PropertyProperty
      = System.Windows.DependencyProperty.Register("M31Property",
                   typeof(double),
                   typeof(PlainMatrixD3ViewModel),
                   new System.Windows.PropertyMetadata(0.0d,
                   OnValuePropertyChanged));

    public double M31Property
    {
      get { return (double)GetValue(PlainMatrixD3ViewModel.M31PropertyProperty); }
      set { SetValue(PlainMatrixD3ViewModel.M31PropertyProperty, value); }
    }
    #endregion
    #region M32Property
    public static readonly System.Windows.DependencyProperty M32PropertyProperty
      = System.Windows.DependencyProperty.Register("M32Property",
                   typeof(double),
                   typeof(PlainMatrixD3ViewModel),
                   new System.Windows.PropertyMetadata(0.0d,
                   OnValuePropertyChanged));

    public double M32Property
    {
      get { return (double)GetValue(PlainMatrixD3ViewModel.M32PropertyProperty); }
      set { SetValue(PlainMatrixD3ViewModel.M32PropertyProperty, value); }
    }
    #endregion
    #region M33Property
    /// <summary>
    /// Paired with MatrixD3.M33; it follows the same type and default rules as M11.
    /// </summary>
    public static readonly System.Windows.DependencyProperty M33PropertyProperty
      = System.Windows.DependencyProperty.Register("M33Property",
                   typeof(double),
                   typeof(PlainMatrixD3ViewModel),
                   new System.Windows.PropertyMetadata(0.0d,
                   OnValuePropertyChanged));

    public double M33Property
    {
      get { return (double)GetValue(PlainMatrixD3ViewModel.M33PropertyProperty); }
      set { SetValue(PlainMatrixD3ViewModel.M33PropertyProperty, value); }
    }
    #endregion
    #region M34Property
    public static readonly System.Windows.DependencyProperty M34PropertyProperty
      = System.Windows.DependencyProperty.Register("M34Property",
                   typeof(double),
                   typeof(PlainMatrixD3ViewModel),
                   new System.Windows.PropertyMetadata(0.0d,
                   OnValuePropertyChanged));

    public double M34Property
    {
      get { return (double)GetValue(PlainMatrixD3ViewModel.M34PropertyProperty); }
      set { SetValue(PlainMatrixD3ViewModel.M34PropertyProperty, value); }
    }
    #endregion
    #region M41Property
    public static readonly System.Windows.DependencyProperty M41PropertyProperty
      = System.Windows.DependencyProperty.Register("M41Property",
                   typeof(double),
                   typeof(PlainMatrixD3ViewModel),
                   new System.Windows.PropertyMetadata(0.0d,
                   OnValuePropertyChanged));

    public double M41Property
    {
      get { return (double)GetValue(PlainMatrixD3ViewModel.M41PropertyProperty); }
      set { SetValue(PlainMatrixD3ViewModel.M41PropertyProperty, value); }
    }
    #endregion
    #region M42Property
    public static readonly System.Windows.DependencyProperty M42PropertyProperty
      = System.Windows.DependencyProperty.Register("M42Property",
                   typeof(double),
                   typeof(PlainMatrixD3ViewModel),
                   new System.Windows.PropertyMetadata(0.0d,
                   OnValuePropertyChanged));

    public double M42Property
    {
      get { return (double)GetValue(PlainMatrixD3ViewModel.M42PropertyProperty); }
      set { SetValue(PlainMatrixD3ViewModel.M42PropertyProperty, value); }
    }
    #endregion
    #region M43Property
    public static readonly System.Windows.DependencyProperty M43PropertyProperty
      = System.Windows.DependencyProperty.Register("M43Property",
                   typeof(double),
                   typeof(PlainMatrixD3ViewModel),
                   new System.Windows.PropertyMetadata(0.0d,
                   OnValuePropertyChanged));

    public double M43Property
    {
      get { return (double)GetValue(PlainMatrixD3ViewModel.M43PropertyProperty); }
      set { SetValue(PlainMatrixD3ViewModel.M43PropertyProperty, value); }
    }
    #endregion
    #region M44Property
    /// <summary>
    /// Last registration, paired with MatrixD3.M44. All sixteen registrations run before any
    /// IProperty field below is initialized.
    /// </summary>
    public static readonly System.Windows.DependencyProperty M44PropertyProperty
      = System.Windows.DependencyProperty.Register("M44Property",
                   typeof(double),
                   typeof(PlainMatrixD3ViewModel),
                   new System.Windows.PropertyMetadata(0.0d,
                   OnValuePropertyChanged));

    public double M44Property
    {
      get { return (double)GetValue(PlainMatrixD3ViewModel.M44PropertyProperty); }
      set { SetValue(PlainMatrixD3ViewModel.M44PropertyProperty, value); }
    }
    #endregion
    #endregion
    #region customized IProperties
    /// <summary>
    /// Yields the descriptors lazily in row-major order: M11 to M14, then M21 and so on to M44.
    /// Each enumeration returns the same sixteen static instances, so consumers can compare them by
    /// reference, and the order stays fixed unless these lines are reordered.
    /// </summary>
    public override System.Collections.Generic.IEnumerable<IProperty> AvailableProperties
    {
      get
      {
        yield return M11IProperty;
        yield return M12IProperty;
        yield return M13IProperty;
        yield return M14IProperty;
        yield return M21IProperty;
        yield return M22IProperty;
        yield return M23IProperty;
        yield return M24IProperty;
        yield return M31IProperty;
        yield return M32IProperty;
        yield return M33IProperty;
        yield return M34IProperty;
        yield return M41IProperty;
        yield return M42IProperty;
        yield return M43IProperty;
        // Final item; the sequence holds exactly sixteen elements and never yields null unless a
        // static initializer below produced one.
        yield return M44IProperty;
      }
    }

    #region original properties
    #region M11IProperty
    /// <summary>
    /// Static field initializers run in textual order, so this descriptor is created after every
    /// DependencyProperty field above has been registered. Each of the sixteen calls passes the
    /// same trailing arguments, and only the name string differs.
    /// </summary>
    public readonly static IProperty M11IProperty = Helper.PropertyOf<PlainMatrixD3ViewModel>("M11Property", true, false, (MetadataCollection)null);
    #endregion
    #region M12IProperty
    public readonly static IProperty M12IProperty = Helper.PropertyOf<PlainMatrixD3ViewModel>("M12Property", true, false, (MetadataCollection)null);
    #endregion
    #region M13IProperty
    public readonly static IProperty M13IProperty = Helper.PropertyOf<PlainMatrixD3ViewModel>("M13Property", true, false, (MetadataCollection)null);
    #endregion
    #region M14IProperty
    public readonly static IProperty M14IProperty = Helper.PropertyOf<PlainMatrixD3ViewModel>("M14Property", true, false, (MetadataCollection)null);
    #endregion
    #region M21IProperty
    public readonly static IProperty M21IProperty = Helper.PropertyOf<PlainMatrixD3ViewModel>("M21Property", true, false, (MetadataCollection)null);
    #endregion
    #region M22IProperty
    public readonly static IProperty M22IProperty = Helper.PropertyOf<PlainMatrixD3ViewModel>("M22Property", true, false, (MetadataCollection)null);
    #endregion
    #region M23IProperty
    public readonly static IProperty M23IProperty = Helper.PropertyOf<PlainMatrixD3ViewModel>("M23Property", true, false, (MetadataCollection)null);
    #endregion
    #region M24IProperty
    public readonly static IProperty M24IProperty = Helper.PropertyOf<PlainMatrixD3ViewModel>("M24Property", true, false, (MetadataCollection)null);
    #endregion
    #region M31IProperty
    public readonly static IProperty M31IProperty = Helper.PropertyOf<PlainMatrixD3ViewModel>("M31Property", true, false, (MetadataCollection)null);
    #endregion
    #region M32IProperty
    public readonly static IProperty M32IProperty = Helper.PropertyOf<PlainMatrixD3ViewModel>("M32Property", true, false, (MetadataCollection)null);
    #endregion
    #region M33IProperty
    public readonly static IProperty M33IProperty = Helper.PropertyOf<PlainMatrixD3ViewModel>("M33Property", true, false, (MetadataCollection)null);
    #endregion
    #region M34IProperty
    public readonly static IProperty M34IProperty = Helper.PropertyOf<PlainMatrixD3ViewModel>("M34Property", true, false, (MetadataCollection)null);
    #endregion
    #region M41IProperty
    public readonly static IProperty M41IProperty = Helper.PropertyOf<PlainMatrixD3ViewModel>("M41Property", true, false, (MetadataCollection)null);
    #endregion
    #region M42IProperty
    public readonly static IProperty M42IProperty = Helper.PropertyOf<PlainMatrixD3ViewModel>("M42Property", true, false, (MetadataCollection)null);
    #endregion
    #region M43IProperty
    public readonly static IProperty M43IProperty = Helper.PropertyOf<PlainMatrixD3ViewModel>("M43Property", true, false, (MetadataCollection)null);
    #endregion
    #region M44IProperty
    /// <summary>
    /// Last descriptor. Adding or removing a matrix entry means changing the registration, this
    /// field, AvailableProperties, FillValueProperties and SetValuePropertyToValue together.
    /// </summary>
    public readonly static IProperty M44IProperty = Helper.PropertyOf<PlainMatrixD3ViewModel>("M44Property", true, false, (MetadataCollection)null);
    #endregion
    #endregion // original properties
    #endregion // customized IProperties
    #endregion // properties
    #region methods

    #region methods of base class
    /// <summary>
    /// Copies each entry of the incoming matrix into its dependency property, row by row. Every
    /// assignment that changes a value fires OnValuePropertyChanged on its own, so the callback
    /// sees the properties partly updated: while M12Property is being set, M13Property through
    /// M44Property still hold the previous entries.
    /// </summary>
    protected override void FillValueProperties(MatrixD3 value)
    {
      // Example: if the incoming matrix differs from the current properties only in M23, only the
      // M23Property assignment below raises the callback, and the other fifteen are silent.
      this.M11Property = value.M11;
      this.M12Property = value.M12;
      this.M13Property = value.M13;
      this.M14Property = value.M14;
      this.M21Property = value.M21;
      this.M22Property = value.M22;
      this.M23Property = value.M23;
      this.M24Property = value.M24;
      this.M31Property = value.M31;
      this.M32Property = value.M32;
      this.M33Property = value.M33;
      this.M34Property = value.M34;
      this.M41Property = value.M41;
      this.M42Property = value.M42;
      this.M43Property = value.M43;
      // After this line all sixteen properties mirror the given matrix, so reading them back in
      // SetValuePropertyToValue reproduces the same entries.
      this.M44Property = value.M44;
    }

    /// <summary>
    /// Rebuilds the whole matrix from the sixteen current property values and assigns it to Model.
    /// The event args are never read, so the result is the same whichever property changed.
    /// </summary>
    protected override void SetValuePropertyToValue(System.Windows.DependencyPropertyChangedEventArgs e)
    {
      // Starting from Identity gives a fully initialized local, but all sixteen entries are
      // overwritten below. With every property still at its default 0.0, the result is therefore
      // the all-zero matrix, not Identity.
      MatrixD3 value = MatrixD3.Identity;
      // Reads go through the CLR wrappers, so each entry is the property's current effective value
      // at the moment this method runs.
      value.M11 = this.M11Property;
      value.M12 = this.M12Property;
      value.M13 = this.M13Property;
      value.M14 = this.M14Property;
      value.M21 = this.M21Property;
      value.M22 = this.M22Property;
      value.M23 = this.M23Property;
      value.M24 = this.M24Property;
      value.M31 = this.M31Property;
      value.M32 = this.M32Property;
      value.M33 = this.M33Property;
      value.M34 = this.M34Property;
      value.M41 = this.M41Property;
      value.M42 = this.M42Property;
      value.M43 = this.M43Property;
      value.M44 = this.M44Property;
      // Model is assigned only once, after every entry is set, so this method never hands Model a
      // half-built matrix.
      this.Model = value;
    }
    #endregion
    #endregion // methods
  }
}
