/*
 * Flow port data that adds an optional interval of valid flows to the base port data. The static
 * constructor builds the ValidFlow property descriptor, marks it editable and gives it a
 * resource-based name, and AvailableProperties appends it to the base list. Serialize, DoClone and
 * the Activator carry the interval through saving, copying and loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Physics.Flows;
using LorsaRa.Physics.Flows.Intervals;
using LorsaRa.Products.Properties;

namespace LorsaRa.Products.Specifications.Flows
{
	public class PortData : Products.Specifications.PortData
	{
		public static readonly IProperty ValidFlowProperty;

		static PortData()
		{
			IProperty property = Common.PropertyDefinitions.Helper.PropertyOf<PortData>(nameof(ValidFlow), true, false,
				(MetadataCollection)null);
			ValidFlowProperty = property;

			// Clears all three read-only flags so the interval can be edited through the property
			// metadata.
			Metadata.IsReadOnlyValueAccess[property.Metadata] = false;
			Metadata.IsReadOnlyValue[property.Metadata] = false;
			Metadata.IsReadOnly[property.Metadata] = false;
			Metadata.Name[property.Metadata] = ResourceValue<string>.GetValue("ValidFlow_Name");
		}

		#region public IFlowInterval ValidFlow { get; set; }

		/// <summary>
		/// Gets or sets interval of valid flows in this port. 
		/// If null, all flows are valid.
		/// </summary>
		public IFlowInterval ValidFlow { get; set; }

		#endregion



		/// <summary>
		/// Appends ValidFlowProperty after the base properties.
		/// </summary>
		public override IEnumerable<IProperty> AvailableProperties =>
			LorsaRa.Common.Collections.Helper.Concat(base.AvailableProperties, ValidFlowProperty);

		#region overrides

		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);
			data.Add(ValidFlow, nameof(ValidFlow), SerializationType.Unknown);
		}

		protected override object DoClone()
		{
			var copy = base.DoClone() as PortData;
			copy.ValidFlow = ValidFlow.CloneOrDefault();
			return copy;
		}

		#endregion


		#region class Activator : Products.Specifications.PortData.Activator

		/// <summary>
		/// Deserialization helper. 
		/// </summary>
		public new class Activator : Products.Specifications.PortData.Activator
		{
			#region overrides

			public override object CreateObject(IDeserializationData data)
				=> new PortData();

			/// <summary>
			/// Restores ValidFlow after the base properties; the as cast gives null for a value
			/// that is not an interval, which leaves all flows valid.
			/// </summary>
			public override void FillProperties(IDeserializationData data, object item)
			{
				base.FillProperties(data, item);

				(item as PortData).ValidFlow = data.GetPropertyValue(nameof(ValidFlow)) as IFlowInterval;
			}

			#endregion
		}

		#endregion
	}
}
