/*
 * Carries the settings for one connection port: an optional region and a dictionary of extra
 * dynamic properties. It is serialized under fixed names that its activator reads back, and
 * cloning gives the copy its own region and dictionary.
 */
using System;
using System.Collections.Generic;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;

using LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Products.Specifications
{
	public class PortData : IHaveAvailableProperties, ISerializable, ICloneable
	{
		#region NestedTypes

		public class Activator : IObjectActivator
		{
			#region Properties

			public bool CanFillProperties
			{ get { return true; } }

			#endregion

			#region Methods

			public virtual object CreateObject(IDeserializationData data)
			{
				return new PortData();
			}

			/// <summary>
			/// Entries read from the stream are added to the dictionary the constructor created,
			/// and only when the stored dictionary has entries; Region may come back null.
			/// </summary>
			public virtual void FillProperties(IDeserializationData data, Object item)
			{
				PortData product = item as PortData;

				IDictionary<DynamicProperty, Object> additionalData =
                    (data.GetPropertyValue("AditionalPortProperties") as IDictionary<DynamicProperty, Object>);
                if (!additionalData.IsNullOrEmpty())
					product.AditionalPortProperties.Add(additionalData);

                product.Region = (data.GetPropertyValue("Region") as IRegion);
            }
			#endregion
		}
		#endregion

		#region Constructors

        /// <summary>
        /// Defines the Region descriptor and then marks its metadata as not read-only, so the value
        /// stays editable.
        /// </summary>
        static PortData()
        {
            PropertyWithDescriptor property;
            RegionProperty = property = Common.PropertyDefinitions.Helper.PropertyOf<PortData>(nameof(Region), true, false, null);

            Metadata.IsReadOnlyValueAccess[property.Metadata] = false;
            Metadata.IsReadOnlyValue[property.Metadata] = false;
            Metadata.IsReadOnly[property.Metadata] = false;
        }
        /// <summary>
        /// Starts with an empty dictionary; because the setter is public it can later become null,
        /// which DoClone handles with a null-conditional.
        /// </summary>
        public PortData()
		{
			AditionalPortProperties = new Dictionary<DynamicProperty, Object>();
		}
		#endregion

		#region Properties

        public static readonly IProperty RegionProperty;

        public IRegion Region { get; set; }

		public Dictionary<DynamicProperty, Object> AditionalPortProperties { get; set; }

		/// <summary>
		/// Only Region is listed; the extra port properties are not exposed as a property
		/// descriptor.
		/// </summary>
		public virtual IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				yield return RegionProperty;
            }
		}

		#endregion

		#region Methods

		public virtual void Serialize(ISerializationData data)
		{
            data.Add(Region, nameof(Region));
			// The literal name must match the one the Activator passes to GetPropertyValue.
			data.AddDictionary(AditionalPortProperties, "AditionalPortProperties");
		}

        public object Clone()
        {
            return DoClone();
        }

        /// <summary>
        /// MemberwiseClone copies the references, so Region and the dictionary are then replaced
        /// with copies to keep the clone from sharing them with this instance.
        /// </summary>
        protected virtual object DoClone()
        {
            PortData connectionData = MemberwiseClone() as PortData;

            connectionData.Region = Region.CloneOrDefault(null);
            connectionData.AditionalPortProperties = AditionalPortProperties?.Clone();

            return connectionData;
        }
        #endregion

    }
}
