/*
 * Represents a named product that holds quantified sub-products in a lazily created Content list,
 * along with a list of appearances, an optional specification it owns, and a back-reference to its
 * container. ContentList keeps each child's Container in step with membership, so adding a product
 * to one list takes it out of its previous container. AllContent and ContentSum walk the content
 * tree, multiplying quantities level by level. Cloning goes through DoClone, where a transient
 * dynamic flag set by CloneWithoutSpecification skips copying the specification. The nested
 * Activator rebuilds a product from serialized data and moves entries from older data formats into
 * dynamic properties.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Factories;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Data;
using LorsaRa.Products.Specifications;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Products
{
   /// <summary>
   /// This class serves as root class to all objects in which products are defined.
   /// </summary>
   [System.Diagnostics.DebuggerDisplay("{Name} - {Type}")]
   public class Product : ItemWithNameDescription, IContentWritable<IItemQuantity<Product, double>>
   {
      /// <summary>
      /// A transient marker read by DoClone on the source product. CloneWithoutSpecification sets
      /// it only for the duration of one clone, and DoClone clears it on the copy.
      /// </summary>
      public static readonly DynamicProperty DoNotCloneSpecificationProperty = DynamicProperty.Register<bool>("DoNotCloneSpecification", false, true,
               (DynamicProperty.CoerceWriteValueDelegate)null, false);

      #region Properties
      public static readonly IProperty TypeProperty;
      public static readonly IProperty SpecificationProperty;
      public static readonly IProperty AppearancesProperty;
      public static readonly IProperty ContentProperty;
      public static readonly IProperty ContainerProperty;

      /// <summary>
      /// Runs once for the type and creates the five descriptors, each with a display resource and
      /// a group. Container is additionally marked read-only for value access, matching its private
      /// setter.
      /// </summary>
      static Product()
      {
         IProperty property;

         TypeProperty = property = Common.PropertyDefinitions.Helper.PropertyOf<Product>("Type", true, false,
               new ResourceValue<string>("Type"));
         Metadata.Group[property.Metadata] = ResourceValue<string>.GetValue("Group_General");
         Metadata.SortPath[property.Metadata] = "Current";

         SpecificationProperty = property = Common.PropertyDefinitions.Helper.PropertyOf<Product>("Specification", false, false,
               new ResourceValue<string>("Specification"));
         Metadata.Group[property.Metadata] = ResourceValue<string>.GetValue("Group_Technical");
         Metadata.IsSortable[property.Metadata] = false;

         AppearancesProperty = property = Common.PropertyDefinitions.Helper.PropertyOf<Product>("Appearances", false, true,
               new ResourceValue<string>("Appearance"));
         Metadata.Group[property.Metadata] = ResourceValue<string>.GetValue("Group_General");
         Metadata.IsSortable[property.Metadata] = false;

         ContentProperty = property = Common.PropertyDefinitions.Helper.PropertyOf<Product>("Content", false, true,
               new ResourceValue<string>("Content"));
         Metadata.Group[property.Metadata] = ResourceValue<string>.GetValue("Group_General");
         Metadata.IsSortable[property.Metadata] = false;

         ContainerProperty = property = Common.PropertyDefinitions.Helper.PropertyOf<Product>("Container", false, false,
               new ResourceValue<string>("Container"));
         Metadata.Group[property.Metadata] = ResourceValue<string>.GetValue("Group_General");
         Metadata.IsSortable[property.Metadata] = false;
         Metadata.IsReadOnlyValueAccess[property.Metadata] = true;
      }

      /// <summary>
      /// Yields the five descriptors in a fixed order. AvailableProperties appends them after the
      /// base properties.
      /// </summary>
      protected static IEnumerable<IProperty> ClrProperties
      {
         get
         {
            yield return TypeProperty;
            yield return ContentProperty;
            yield return ContainerProperty;
            yield return SpecificationProperty;
            yield return AppearancesProperty;
         }
      }

      #endregion 

      IMultiCulture<string> _type;
      ContentList _content;
      AppearanceList<IAppearance> _appearances;
      Product _container;
      ISpecification _specification;

      public class ContentList : ItemQuantityList<Product, double>
      {
         private Product _parent;

         public ContentList(Product parent)
         {
            ValidationHelper.ValidateNonNullArgument(parent, nameof(parent));
            _parent = parent;
         }
         public Product Parent
         {
            get { return _parent; }
         }

         /// <summary>
         /// On add, an item still held by another product is first removed from that product's list
         /// and then pointed here, before the base notification runs, so listeners see the new
         /// container. On removal the base runs first, and Container is cleared only if it still
         /// points here, so an item already moved elsewhere keeps its new container.
         /// </summary>
         protected override void OnItemContainmentChanged(int index, IItemQuantity<Product, double> item, bool added)
         {
            if (added)
            {
               if (item.Item.Container != Parent)
               {
                  if (item.Item.Container != null)
                     item.Item.Container.Content.Remove(item);
                  item.Item.Container = Parent;
               }
               base.OnItemContainmentChanged(index, item, added);
            }
            else
            {
               base.OnItemContainmentChanged(index, item, added);
               if (item.Item.Container == _parent)
                  item.Item.Container = null;
            }
         }
      }

      /// <summary>
      /// Both public constructors create the appearances list and track it. The protected one,
      /// called with false, leaves the list null so the Activator can build it from stored data.
      /// </summary>
      public Product() : this(true, 0) { }
      public Product(int appearancesCapacity) : this(true, appearancesCapacity) { }
      protected Product(bool registerSubChanges, int appearancesCapacity)
      {
         if (registerSubChanges)
         {
            _appearances = new AppearanceList<IAppearance>(this, appearancesCapacity);
            RegisterSubChange(true, _appearances, nameof(Appearances));
         }
      }

      /// <summary>
      /// The products content.
      /// </summary>
      public ContentList Content
      {
         get
         {
            // The list is created and registered for change tracking on first access. HasContent
            // reads the field directly, so it never creates an empty list.
            if (_content == null)
            {
               _content = new ContentList(this);
               RegisterSubChange(true, _content, nameof(Content));
            }
            return _content;
         }
      }

      public bool HasContent
      {
         get { return _content != null && _content.Count > 0; }
      }

      IEnumerable<IItemQuantity<Product, double>> IContent<IItemQuantity<Product, double>>.Content
      {
         get
         {
            // This interface view returns null rather than an empty list, although reading Content
            // here still creates the list.
            if (Content.Count <= 0)
               return null;
            return Content;
         }
      }

      System.Collections.Generic.IList<IItemQuantity<Product, double>> IContentWritable<IItemQuantity<Product, double>>.Content
      {
         get { return this.Content; }
      }

      public Product Container
      {
         get { return _container; }
         private set
         {
            if (_container == value)
               return;

            SetValue<Product>(nameof(Container), value, ref _container, false);
         }
      }

      public IMultiCulture<string> Type
      {
         get { return _type; }
         set
         {
            // SetValue receives the reference inequality as its changed flag, so assigning the
            // same instance does nothing.
            SetValue<IMultiCulture<string>>(nameof(Type), _type != value, value, ref _type);
         }
      }

      public Subject Producer
      {
         get { return this.Value<Subject>(Helper.ProducerProperty); }
         set { SetValue(Helper.ProducerProperty, value); }
      }

      public Group[] Groups
      {
         get { return this.Value<Group[]>(Helper.GroupsProperty); }
         set { SetValue(Helper.GroupsProperty, value); }
      }

      public AppearanceList<IAppearance> Appearances
      {
         get { return _appearances; }
      }

      public ISpecification Specification
      {
         get { return _specification; }
         set
         {
            if (_specification != value)
            {
               // The order matters: stop tracking the old specification and clear its owner, then
               // store the new one and make this product its owner, then track it. The
               // notification carries both values and is skipped while change notifications are
               // suppressed.
               RegisterSubChange(false, _specification, nameof(Specification));
               if (_specification != null)
                  _specification.Owner = null;
               ISpecification oldSpec = _specification;
               _specification = value;
               if (_specification != null)
                  _specification.Owner = this;
               RegisterSubChange(true, _specification, nameof(Specification));
               if (!SuppressingChangeNotifications)
                  OnPropertyChanged(nameof(Specification), value, oldSpec);
            }
         }
      }

      public override IEnumerable<IProperty> AvailableProperties
      {
         get
         {
            // Only a concrete Specification contributes its SettingsProperties. Any other
            // ISpecification adds nothing.
            if (Specification is Specification)
            {
               IEnumerable<IProperty> sps = (Specification as Specification).SettingsProperties;
               return base.AvailableProperties.Concat(ClrProperties).Concat(sps);
            }
            return base.AvailableProperties.Concat(ClrProperties);
         }
      }

      /// <summary>
      /// Gets all content including all sub levels.
      /// </summary>
      public IEnumerable<IItemQuantity<Product, double>> AllContent(double quantityMultiplier = 1)
      {
         // Walks depth-first: each entry is followed by its descendants, scaled by the multiplier
         // times that entry's quantity. Example: if A holds 2 B and B holds 3 C, A.AllContent()
         // yields (B,2) then (C,6). With multiplier 1 the stored entries are yielded as they are;
         // otherwise new ItemQuantity objects are created.
         if (!Common.Collections.Helper.HasContent<IItemQuantity<Product, double>>(this))
            yield break;
         foreach (IItemQuantity<Product, double> content in Content)
         {
            if (quantityMultiplier == 1)
               yield return content;
            else
               yield return new ItemQuantity<Product, double>(content.Item, quantityMultiplier * content.Quantity);
            foreach (IItemQuantity<Product, double> content2 in content.Item.AllContent(quantityMultiplier * content.Quantity))
               yield return content2;
         }
      }

      /// <summary>
      /// Gets a content sum of all directly and indirectly contained items.
      /// </summary>
      public IEnumerable<IItemQuantity<Product, double>> ContentSum(IEqualityComparer<Product> comparer = null,
         double quantityMultiplier = 1)
      {
         // Feeds the flattened, multiplied sequence from AllContent to Common.Helper.Sum, using
         // the given comparer to match products.
         foreach (IItemQuantity<Product, double> item in Common.Helper.Sum(AllContent(quantityMultiplier), false, comparer))
            yield return item;
      }

      public Product Clone()
      {
         return base.Clone() as Product;
      }

      public Product DeepClone()
      {
         // Everything except the specification is cloned first. A deep copy of the current
         // specification is then assigned through the setter, so the copy is owned by and tracked
         // for the new product.
         Product result = CloneWithoutSpecification();
         result.Specification = (Specification as Specification).DeepClone();
         return result;
      }

      public Product CloneWithoutSpecification()
      {
         // The flag lives on this instance and is removed in finally even if Clone throws. Locking
         // on the product serialises concurrent calls to this method, which share that flag.
         lock (this)
         {
            Product result = null;
            try
            {
               SetValueFast(DoNotCloneSpecificationProperty, true);
               result = Clone();
            }
            finally
            {
                              ClearValueFast(DoNotCloneSpecificationProperty);
            }
            return result;
         }
      }

      public override string ToString()
      {
         // Prefers the name, then the specification's text, then the base text.
         if (!Name.IsNull()) return Name.Current;
         if (!Specification.IsNull()) return Specification.ToString();
         return base.ToString();
      }

      #region ISerializable Members

      public override void Serialize(ISerializationData data)
      {
         base.Serialize(data);

         data.AddReferenceType<IMultiCulture<string>>(_type, "Type");
         data.AddArray(_content, "Content", true, SerializationType.Unknown);
         // Appearances implementing IDependantAppearance, such as ProductSceneNodeAppearance, are
         // left out of the stored data.
         data.AddArray(_appearances.Where(a => !(a is IDependantAppearance)).ToArray(),
               "Appearances", true, SerializationType.Unknown);
         data.AddReferenceType<ISpecification>(_specification, "Specification");
      }

      #endregion

      #region ICloneable Members

      protected override object DoClone(object context)
      {
         // Starting from the base clone, every field that refers to this product's own structures
         // is replaced. The flag is cleared on the copy, and the container is reset so the clone
         // starts outside any parent.
         Product result = base.DoClone(context) as Product;
         result.ClearValueFast(DoNotCloneSpecificationProperty);
         result._container = null;

         if (HasContent)
         {
            result._content = new ContentList(result);
            // If the specification reports that it generates owner content, the clone gets an
            // empty ContentList. Otherwise each entry is cloned with the same context.
            bool doClone = (_specification as Specification)?.GeneratesOwnerContent != true;
            if (doClone)
            {
               result._content.Add(_content.Select(c => c.CloneWithContext(context)));
            }
            result.RegisterSubChange(true, result._content, nameof(Content));
         }
         else
            result._content = null;

         result._type = _type.CloneOrDefault();
         result.RegisterSubChange(true, result._type, nameof(Type));

         // The appearances list is cloned with the new product as parent. The callback stores the
         // copy in the clone's private field.
         this._appearances.Clone(result, true, (newParent, clonedList) =>
         {
            (newParent as Product)._appearances = clonedList;
         });

         if (_specification != null)
         {
            // The Ports value and the shared specification reference are dropped from the clone.
            // Unless the flag is set on this product, the specification is cloned and assigned
            // through the setter, which takes ownership. This happens only when the clone is a
            // different instance.
            result.ClearValue(Helper.PortsProperty);
            result._specification = null;
            if (!Contains(DoNotCloneSpecificationProperty))
            {
               ISpecification newSpec = _specification.CloneWithContext(context);
               if (newSpec != _specification)
                  result.Specification = newSpec;
            }
         }

         // The appearances are registered only after the specification step, once the cloned list
         // is in place.
         result.RegisterSubChange(true, result._appearances, nameof(Appearances));

         return result;
      }

      #endregion ICloneable Members

      public new class Activator : ItemWithNameDescription.Activator
      {
         public override object CreateObject(IDeserializationData data)
         {
            // The protected constructor with false creates no appearances list. FillProperties
            // assigns one later.
            return new Product(false, 0);
         }

         public override void FillProperties(IDeserializationData data, object item)
         {
            base.FillProperties(data, item);
            Product product = item as Product;

            product._type = (IMultiCulture<string>)data.GetPropertyValue("Type");

            // Data older than format 14 stored Producer, Supplier and Memo as plain entries.
            // Producer and Memo move into dynamic properties when present, and Supplier is read
            // and discarded.
            if (data.Reader.Version < 14)
            {
               Subject producer = (Subject)data.GetPropertyValue("Producer");
               _ = (Subject)data.GetPropertyValue("Supplier");
               IMultiCulture<string> memo = (IMultiCulture<string>)data.GetPropertyValue("Memo");
               if (producer != null)
                  product.SetValueFast(Helper.ProducerProperty, producer);

               if (memo != null)
                  product.SetValueFast(Helper.MemoProperty, memo);
            }

            IEnumerable<IItemQuantity<Product, double>> content = (IEnumerable<IItemQuantity<Product, double>>)data.GetPropertyValue("Content");
            if (content != null)
            {
               // Notifications are suppressed on the list and on each child while loading.
               // Container is set explicitly after each Add.
               using (product.Content.SuppressChangeNotifications())
               {
                  foreach (IItemQuantity<Product, double> prodAnz in content)
                  {
                     using (prodAnz.Item.SuppressChangeNotifications())
                     {
                        product.Content.Add(prodAnz);
                        prodAnz.Item.Container = product;
                     }
                  }
               }
            }

            // Data older than format 47 stored groups as a plain entry. They are copied into
            // GroupsProperty only when the array is non-empty.
            if (data.Reader.Version < 47)
            {
               Group[] groups = (Group[])data.GetPropertyValue("Groups");

               if (!Common.Collections.Helper.IsNullOrEmpty(groups))
                  product.SetValueFast(Helper.GroupsProperty, groups);
            }

            // Missing appearances produce an empty list, so Appearances is never left null after
            // loading.
            IEnumerable<IAppearance> apps = (IEnumerable<IAppearance>)data.GetPropertyValue("Appearances");
            if (apps != null)
               product._appearances = new AppearanceList<IAppearance>(product, apps);
            else
               product._appearances = new AppearanceList<IAppearance>(product);

            // The specification goes through the setter so its owner and tracking are set. The
            // appearances and type are registered last, after all fields are assigned.
            product.Specification = (ISpecification)data.GetPropertyValue("Specification");
            product.RegisterSubChange(true, product.Appearances, nameof(Appearances));

            product.RegisterSubChange(true, product.Type, nameof(Type));
         }
      }
   }
}
