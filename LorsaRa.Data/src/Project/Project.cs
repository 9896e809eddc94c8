using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.IO;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;

namespace LorsaRa.Data.Project
{
  /// <summary>
  /// A class that stores data about a project.
  /// </summary>
  public class Project : DynamicProperties, IProject
  {
    /// <summary>
    /// Null until set or loaded; Serialize writes them as references, so a null is stored as it
    /// stands.
    /// </summary>
    private Subject _supplier = null;
    private Subject _customer = null;
    /// <summary>
    /// Defaults to the local time of construction; FillProperties overwrites it when loading.
    /// </summary>
    private System.DateTime _date = System.DateTime.Now;
    private IMultiCulture<string> _name;
    private IMultiCulture<string> _description;
    private IMultiCulture<string> _memo;

    public static readonly IProperty NameProperty;

    public static readonly IProperty DescriptionProperty;

    public static readonly IProperty MemoProperty;

    public static readonly IProperty DateProperty;

    public static readonly IProperty SupplierProperty;

    public static readonly IProperty CustomerProperty;

    /// <summary>
    /// Builds the static property descriptors once per type; General and Business groups come from
    /// resource keys, not literal text.
    /// </summary>
    static Project()
    {
      var generalGroup = new ResourceValue<string>("Group_General");
      var businessGroup = new ResourceValue<string>("Group_Business");
      IProperty property;

      property = NameProperty = Common.PropertyDefinitions.Helper.PropertyOf<Project>(nameof(Name),
        false, false, new ResourceValue<string>("Name"));
      Metadata.Group.SetValue(property.Metadata, generalGroup, null, null);

      property = DescriptionProperty = Common.PropertyDefinitions.Helper.PropertyOf<Project>(nameof(Description),
        false, false, new ResourceValue<string>("Description"));
      Metadata.Group.SetValue(property.Metadata, generalGroup, null, null);

      // Only Date passes isReadOnlyValue true; Name, Description and Memo pass false.
      property = MemoProperty = Common.PropertyDefinitions.Helper.PropertyOf<Project>(nameof(Memo), false, false,
        new ResourceValue<string>("Memo"));
      Metadata.Group.SetValue(property.Metadata, generalGroup, null, null);

      property = DateProperty = Common.PropertyDefinitions.Helper.PropertyOf<Project>(nameof(Date), true, false,
        new ResourceValue<string>("Date"));
      Metadata.Group.SetValue(property.Metadata, generalGroup, null, null);

      // Supplier and Customer go into the Business group so they are grouped apart from the
      // general fields.
      property = SupplierProperty = Common.PropertyDefinitions.Helper.PropertyOf<Project>(nameof(Supplier));
      Metadata.Group.SetValue(property.Metadata, businessGroup, null, null);

      property = CustomerProperty = Common.PropertyDefinitions.Helper.PropertyOf<Project>(nameof(Customer));
      Metadata.Group.SetValue(property.Metadata, businessGroup, null, null);
    }

    /// <summary>
    /// Available properties.
    /// </summary>
    public override IEnumerable<IProperty> AvailableProperties
    {
      get
      {
        // Base properties come first, then the project's own in a fixed order, which any consumer
        // listing them will see.
        foreach (var ap in base.AvailableProperties)
        {
          yield return ap;
        }
        yield return NameProperty;
        yield return DescriptionProperty;
        yield return MemoProperty;
        yield return DateProperty;
        yield return SupplierProperty;
        yield return CustomerProperty;
      }
    }

    /// <summary>
    /// The <see cref="Subject"/> that is used for supplier data in the project.
    /// </summary>
    public Subject Supplier
    {
      get { return _supplier; }
      set { SetValue(nameof(Supplier), _supplier != value, value, ref _supplier); }
    }

    /// <summary>
    /// The <see cref="Subject"/> that is used for customer data in the project.
    /// </summary>
    public Subject Customer
    {
      get { return _customer; }
      set { SetValue(nameof(Customer), _customer != value, value, ref _customer); }
    }

    /// <summary>
    /// Gets or sets the date of the project. If not explicitly set, this property
    /// will be initialized with current date on project creation.
    /// </summary>
    public System.DateTime Date
    {
      get { return _date; }
      // Date passes an extra false to SetValue that the reference-typed properties do not pass.
      set { SetValue(nameof(Date), _date != value, value, ref _date, false); }
    }

    /// <summary>
    /// Gets or sets the name of the <see cref="Project"/>.
    /// </summary>
    public IMultiCulture<string> Name
    {
      get { return _name; }
      set { SetValue(nameof(Name), _name != value, value, ref _name); }
    }

    /// <summary>
    /// Gets or sets the description of the <see cref="Project"/>.
    /// </summary>
    public IMultiCulture<string> Description
    {
      get { return _description; }
      set { SetValue(nameof(Description), _description != value, value, ref _description); }
    }

    /// <summary>
    /// Gets or sets the memo for the <see cref="Project"/>.
    /// </summary>
    public IMultiCulture<string> Memo
    {
      get { return _memo; }
      set { SetValue(nameof(Memo), _memo != value, value, ref _memo); }
    }

    /// <summary>
    /// An activator for the <see cref="Project"/> class.
    /// </summary>
    public class Activator : DynamicProperties.Activator
    {
      public override object CreateObject(IDeserializationData data)
      {
        return new Project();
      }

      /// <summary>
      /// Assigns the backing fields directly instead of through the setters, so no change
      /// notifications are raised while loading.
      /// </summary>
      public override void FillProperties(IDeserializationData data, object item)
      {
        // loads all dynamic properties first
        base.FillProperties(data, item);

        Project p = item as Project;

        p._name = (IMultiCulture<string>)data.GetPropertyValue("Name");
        p._description = (IMultiCulture<string>)data.GetPropertyValue("Description");
        p._memo = (IMultiCulture<string>)data.GetPropertyValue("Memo");
        p._supplier = (Subject)data.GetPropertyValue("Supplier");
        p._customer = (Subject)data.GetPropertyValue("Customer");
        // The unboxing cast throws if the stored Date is missing or not a DateTime.
        p._date = (System.DateTime)data.GetPropertyValue("Date");

        // Re-registers sub-change tracking for loaded values, since bypassing the setters skips
        // that step.
        p.RegisterSubChange(true, p._name, "Name");
        p.RegisterSubChange(true, p._description, "Description");
        p.RegisterSubChange(true, p._memo, "Memo");
        p.RegisterSubChange(true, p._supplier, "Supplier");
        p.RegisterSubChange(true, p._customer, "Customer");
      }
    }

    #region INameDescription

    /// <summary>
    /// Gets the name of a document.
    /// </summary>
    string INameDescription.Name { get { return Name?.Current; } }

    /// <summary>
    /// Gets the description of a document.
    /// </summary>
    string INameDescription.Description { get { return Description?.Current; } }

    #endregion

    #region Serializable

    /// <summary>
    /// Serializes the <see cref="Project"/>.
    /// </summary>
    /// <param name="data">The interface to write the data to.</param>
    public override void Serialize(ISerializationData data)
    {
      // Keys written here must match the names read back in Activator.FillProperties.
      base.Serialize(data);
      data.Add(_name, "Name", SerializationType.ReferenceType);
      data.Add(_description, "Description", SerializationType.ReferenceType);
      data.Add(_memo, "Memo", SerializationType.ReferenceType);
      data.AddReferenceType(_supplier, "Supplier");
      data.AddReferenceType(_customer, "Customer");
      data.AddValueType(_date, "Date");
    }

    #endregion

    #region ICloneable

    /// <summary>
    /// Cloning a project is not supported; any clone attempt throws.
    /// </summary>
    protected override object DoClone(object context)
    {
      throw new System.NotSupportedException();
    }

    #endregion

  }
}
