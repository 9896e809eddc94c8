using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Products;
using LorsaRa.UI.WPF.PropertyDefinitions;
using System;
using CalreLor.Core.Project;
using CalreLor.Core.ProductCatalogs;
using CalreLor.Core.ServerServices;

namespace CalreLor.Core
{
	/// <summary>
	/// Property for display the dimensions of the <see cref="SwitchgearItem"/>.
	/// </summary>
	/// <seealso cref="LorsaRa.Common.PropertyDefinitions.Property" />
	public class DimensionsProperty : Property
	{
		#region Instance

		/// <summary>
		/// Gets a singleton instance of this class.
		/// </summary>
		public static readonly DimensionsProperty Instance = new DimensionsProperty();

		#endregion Instance

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="DimensionsProperty"/> class.
		/// </summary>
		public DimensionsProperty()
		   : base("Dimensions", null, typeof(SwitchgearItem), new MetadataCollection())
		{
			// Values are shown in millimetres; GetValue converts sizes by multiplying by 1000.
			LorsaRa.Common.Metadata.Name[this.Metadata] = ResourceValue<string>.GetValue("Group_Dimensions") + " [mm]";
			LorsaRa.UI.WPF.PropertyDefinitions.Metadata.UseTextColumn[this.Metadata] = true;
		}

		#endregion Construction

		#region Methods

		/// <summary>
		/// Gets the default value.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <returns>The default value for this property.</returns>
		protected override object GetDefaultValue(object owner)
		{
			return string.Empty;
		}

		/// <summary>
		/// Gets a value indicating whether this property is read-only.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <returns><see langword="true" /> if this property is read-only; otherwise, <see langword="false" />.</returns>
		protected override bool GetIsReadOnly(object owner)
		{
			// Dimensions are calculated from the switchgear, so they can only be displayed;
			// SetValue throws.
			return true;
		}

		/// <summary>
		/// Gets the value for the specified owner.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="value">The value.</param>
		/// <param name="throwExceptionIfNotFound">if set to <c>true</c> if an exception should be thrown if the property was not found.</param>
		/// <returns><see langword="true" /> if the owner is a switchgear and a value was provided; otherwise, <see langword="false" />.</returns>
		protected override bool GetValue(object owner, out object value, bool throwExceptionIfNotFound)
		{
			var switchgear = owner as SwitchgearItem;
			// A null owner or an owner that is not a SwitchgearItem gives an empty text and
			// reports no value.
			if(switchgear.IsNull<SwitchgearItem>())
			{
				value = string.Empty;
				return false;
			}
			var size = switchgear.GetSwitchgearSize();
			// Sizes are in metres; a size of 0.6 x 1.2 x 0.25 is shown as "600 x 1200 x 250".
			value = string.Format("{0} x {1} x {2}", size.Width *1000, size.Height * 1000, size.Depth * 1000);
			return true;
		}

		/// <summary>
		/// Gets the type of the value.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <returns>Type of property value.</returns>
		protected override Type GetValueType(object owner)
		{
			return typeof(string);
		}

		/// <summary>
		/// Sets the value for the specified owner.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="value">The value.</param>
		/// <exception cref="NotSupportedException"></exception>
		protected override void SetValue(object owner, object value)
		{
			throw new NotSupportedException();
		}

		#endregion Methods
	}
}
