/*
 * Base for specifications attached to a Product. It keeps the owning product and a data object,
 * and applies itself to the owner through Set, DoSet and SetToOwner, which can rebuild the owner's
 * appearances. Changes to Data, and any property accepted by IsSetRequired, re-apply the
 * specification while an owner exists, unless that is suppressed by a counted, disposable guard.
 * Changing Owner clears the old owner and sets the new one. Cloning detaches the copy from the
 * owner and the guard, and clones the data.
 */
using System;
using System.Collections.Generic;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;

using LorsaRa.Data;

using LorsaRa.Modelling;

using DataContexts = LorsaRa.Common.Contexts;

namespace LorsaRa.Products.Specifications
{
    public abstract class Specification : Common.Specifications.Specification<Product>, ISpecification
	{
        #region Nested Types

        /// <summary>
        /// A single shared guard counts nested suppressions; Set is re-run only when the last one
        /// is disposed.
        /// </summary>
        private class SuppressSpecificationSetHelper : IDisposable
        {
            #region Constructors

            public SuppressSpecificationSetHelper(Specification specification, Boolean callSetAfterDispose)
            {
                Specification = specification;
                CallSetAfterDispose = callSetAfterDispose;
                // Begins at 1 because creating the guard is the first suppression.
                SuppressCounter = 1;
            }

            #endregion

            #region Properties

            public Specification Specification { get; }
            public Boolean CallSetAfterDispose { get; }
            public Int32 SuppressCounter { get; set; }

            #endregion

            #region Methods

            /// <summary>
            /// Disposing more times than suppressions were taken is ignored once the count is 0.
            /// Only the flag from the first call counts: Suppress(true), then Suppress(false),
            /// gives a count of 2; two Dispose calls bring it to 0 and call Set.
            /// </summary>
            public void Dispose()
            {
                if (SuppressCounter > 0) SuppressCounter--;
                else return;

                if (SuppressCounter == 0)
                {
                    Specification._specificationSetSuppressHelper = null;
                    if (CallSetAfterDispose) Specification.Set(Specification.Owner);
                }
            }

            #endregion


        }

        public abstract new class Activator : DynamicProperties.Activator
        {
            #region Properties


            #endregion

            #region Methods

            /// <summary>
            /// Data goes through the property setter, so ValidateData and the change notification
            /// run. Owner is then written straight to the field, which skips OnOwnerChanged;
            /// OnActivated applies the owner after loading.
            /// </summary>
            public override void FillProperties(IDeserializationData data, Object item)
            {
                base.FillProperties(data, item);

                Specification specification = item as Specification;

                specification.Data = data.GetPropertyValue(nameof(Data));

                // Warning: we are overriding the behaviour of DynamicProperties.Activator because the we can
                // access directly the dynamic properties field BUT we handle the owner ourselves, not allowing
                // the "Owner" property of the Specification. This should be ok, because the specification is owned by the owner.
                DynamicProperties DP = (DynamicProperties)(data.GetPropertyValue("DP"));
                if (DP != null)
                {
                    foreach (DynamicProperty property in DP.Properties)
                    {
                        specification.SetValueFast(property, DP.GetValue(property, true));
                    }
                    DP.CopyTo(specification, false, null);
                }

                specification._owner = (Product)data.GetPropertyValue(nameof(Owner));
                specification.RegisterSubChange(true, specification._owner, nameof(Owner));
            }

            #endregion
        }
        #endregion

        #region Constructors

        static Specification()
        {
            DataProperty = Common.PropertyDefinitions.Helper.PropertyOf<Specification>(nameof(Data), true, false, null);
        }

		protected Specification()
		{
		}
		#endregion

		#region Instance Variables
        
        private Product _owner;
        private Object _data;

        private SuppressSpecificationSetHelper _specificationSetSuppressHelper;

		#endregion

        #region Properties

        public static readonly IProperty DataProperty;

        public new Product Owner
        {
            get { return _owner; }
            // SetValue raises a change named Owner, which DoOnPropertyChanged turns into
            // OnOwnerChanged with the old and new products.
            set { if (_owner != value) SetValue(nameof(Owner), value, ref _owner); }
        }

        public Object Data
        {
            get { return _data; }
            // Routed through SetData, so derived types can validate the value or suppress
            // notification.
            set { SetData(value); }
        }

        public virtual IEnumerable<IProperty> SettingsProperties
        {
            get
            {
                yield break;
            }
        }

        public virtual Boolean GeneratesOwnerContent { get { return false; } }

        /// <summary>
        /// True while any guard from SuppressSpecificationSet is still undisposed.
        /// </summary>
        public virtual Boolean IsSpecificationSetSuppressed { get { return _specificationSetSuppressHelper != null; } }

        protected abstract IEnumerable<IProductAppearanceFactory> AppearanceFactories { get; }
        #endregion

        #region Methods

        /// <summary>
        /// Nested calls return the same guard and raise its count, so every returned object must be
        /// disposed exactly once.
        /// </summary>
        public IDisposable SuppressSpecificationSet(Boolean setWhenDisposed)
        {
            if (_specificationSetSuppressHelper != null) _specificationSetSuppressHelper.SuppressCounter++; 
            else _specificationSetSuppressHelper =
                    new SuppressSpecificationSetHelper(this, setWhenDisposed);

            return _specificationSetSuppressHelper;
        }

        public virtual void Clear(Product product)
        {

        }

        public override void Serialize(ISerializationData data)
		{
            base.Serialize(data);

            data.AddReferenceType(_owner, "Owner");
            data.AddValueType(true, "DataIsSerialized"); //Backward compatibility

            data.Add(Data, nameof(Data));
		}

        /// <summary>
        /// Runs after loading because the activator set the owner field directly; OnOwnerChanged
        /// with a null old owner only performs Set on the current Owner.
        /// </summary>
        public virtual void OnActivated(Common.XML.IReader reader)
        {
            OnOwnerChanged(null, Owner);
        }

        /// <summary>
        /// After the base clone, Data is assigned again with a CloneOrDefault copy of this
        /// instance's data, which goes through SetData on the clone.
        /// </summary>
        public Specification DeepClone()
        {
            Specification clone = (base.Clone() as Specification);

            clone.Data = Data.CloneOrDefault((Object)null);

            return clone;
        }

        /// <summary>
        /// Returns false, changing nothing, when there are no factories or no Data. Otherwise each
        /// factory's appearance replaces the entry Find locates in Owner.Appearances, or is
        /// appended when Find gives a negative index. Owner must be set on this path.
        /// </summary>
        public Boolean UpdateOwnerAppearances()
        {            
            IEnumerable<IProductAppearanceFactory> appearanceFactories = AppearanceFactories;
            if (appearanceFactories == null || Data == null) return false;

            foreach (IProductAppearanceFactory factory in appearanceFactories)
            {
                //The appearances can be dependent on data type, so check if appearance of specific type is prsenet in product appearances.
                Int32 index = factory.Find(Owner.Appearances);
                if (index < 0) Owner.Appearances.Add(factory.CreateObject());
                else
                {
                    LorsaRa.Data.IAppearance appearance = factory.CreateObject();
                    Owner.Appearances[index] = appearance;
                }
            }

            return true;
        }

        protected virtual Boolean DataIsValid
        {
            get { return Data != null; }
        }

        protected virtual void ValidateData(Object data)
        {
        }

        protected virtual Boolean DataState(Object data)
        {
            return data != null;
        }


        /// <summary>
        /// The result is true when the target had no specification and received this one, or when
        /// SetToOwner reports a change. The owner is updated inside a notification suppression, and
        /// a new one is not opened when the owner already suppresses.
        /// </summary>
        protected override Boolean DoSet(Product target, Boolean updateAppearances)
        {
            Boolean result = target.Specification == null;
            if (result)
                target.Specification = this;

            if (target == Owner)
            {
                if (Owner.SuppressingChangeNotifications) result |= SetToOwner(updateAppearances);
                else using (Owner.SuppressChangeNotifications(null)) result |= SetToOwner(updateAppearances);
            }

            return result;
        }

        /// <summary>
        /// Derived types extend this to push more state onto the owner; it reports true when it
        /// does not rebuild appearances.
        /// </summary>
        protected virtual Boolean SetToOwner(Boolean updateAppearances)
        {
            if (updateAppearances)
                return UpdateOwnerAppearances();
            return true;
        }

        /// <summary>
        /// Owner, guard and data are reset first so the clone shares none of them. With _data at
        /// null, the later Data assignment registers the cloned data on the clone and does not
        /// unregister the original's data from it.
        /// </summary>
        protected override object DoClone(object context)
        {
            Specification clone = base.DoClone(context) as Specification;
            clone._owner = null;
            clone._specificationSetSuppressHelper = null;
            clone._data = null;

            clone.Data = Data.CloneWithContext(context);

            return clone;
        }

        protected override void DoOnPropertyChanged(string propertyName, Object newValue = null, Object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == nameof(Owner))
                OnOwnerChanged(oldValue as Product, newValue as Product);
        }

        /// <summary>
        /// Re-applies the specification to the owner on relevant changes, but not while suppressed
        /// or without an owner.
        /// </summary>
        protected override void DoOnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.DoOnPropertyChanged(e);

            if (!IsSpecificationSetSuppressed && Owner != null)
            {
                String propertyName = e.PropertyName;
                if (IsSetRequired(e, propertyName))
                    // In case of regulator do not update appearances.
                    Set(Owner, propertyName != "Regulator");
            }
        }

        protected virtual Boolean CanSerializeData()
        {
            return true;
        }

        /// <summary>
        /// By default only a change of Data requires applying the specification again.
        /// </summary>
        protected virtual Boolean IsSetRequired(System.EventArgs args, String propertyName)
        {
            return propertyName == nameof(Data);
        }

        /// <summary>
        /// Returns early on the same reference. Otherwise it unregisters the old data, lets
        /// ValidateData see the new value before it is stored, stores and registers it, and raises
        /// the change only when notify is true, which is what triggers Set.
        /// </summary>
        protected virtual void SetData(Object value, Boolean notify = true)
        {
            Object oldData = Data;
            if (value == oldData) return;

            RegisterSubChange(false, oldData, nameof(Data));

            ValidateData(value);

            _data = value;
            RegisterSubChange(true, Data, nameof(Data));

            if (notify)
                OnPropertyChanged(nameof(Data), value, oldData);
        }

        /// <summary>
        /// Set uses the current Owner property, not the newOwner argument.
        /// </summary>
        protected virtual void OnOwnerChanged(Product oldOwner, Product newOwner)
        {
            if (oldOwner != null) Clear(oldOwner);
            if (Owner != null) Set(Owner);
        }


        #endregion

    }
}
