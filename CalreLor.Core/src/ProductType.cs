namespace CalreLor.Core
{
	using System;
	using LorsaRa.Common;
	using LorsaRa.Common.XML;

	/// <summary>
	/// Represents the type of a <see cref="LorsaRa.Products.Product"/> (e.g. cabinet, frontplate, busbar).
	/// This class is used as a replacement for enumerations due to obtain modularity and decoupling the data from the application.
	/// </summary>
	public class ProductType : ISerializable
	{
		#region Constants

		/// <summary>
		/// Gets the type ID of heating.
		/// </summary>
		public const string HeatingTypeId = "31277";
		/// <summary>
		/// Gets the type ID of ventilation.
		/// </summary>
		public const string VentilationTypeId = "31276";
		/// <summary>
		/// Gets the type ID of busbar.
		/// </summary>
		public const string BusbarTypeId = "31280";
		/// <summary>
		/// Gets the type ID of insert.
		/// </summary>
		public const string InsertTypeId = "31283";
		/// <summary>
		/// Gets the type ID of enclosure.
		/// </summary>
		public const string EnclosureTypeId = "31278";
		/// <summary>
		/// Gets the type ID of terminal.
		/// </summary>
		public const string TerminalTypeId = "31282";
		/// <summary>
		/// Gets the type ID of wallbox.
		/// </summary>
		public const string WallBoxId = "31284";
		/// <summary>
		/// Gets the type ID of frame.
		/// </summary>
		public const string FrameId = "31279";
		/// <summary>
		/// Gets the type ID of frontplate.
		/// </summary>
		public const string FrontplateId = "31774";
		/// <summary>
		/// Gets the type ID of metering box.
		/// </summary>
		public const string MeterBoxId = "31775";
		/// <summary>
		/// Gets the type ID of circuit breaker.
		/// </summary>
		public const string CircuitBreakerId = "31936";
		/// <summary>
		/// Gets the type ID of residual current device.
		/// </summary>
		public const string ResidualCurrentDeviceId = "31935";
		/// <summary>
		/// Gets the type ID of wiring ducts.
		/// </summary>
		public const string WiringDuctsId = "31938";
		/// <summary>
		/// Gets the type ID of RCCB set.
		/// </summary>
		public const string RCCBSetId = "31937";
		/// <summary>
		/// Gets the type ID of DIN-Rail.
		/// </summary>
		public const string DINRailId = "31939";
		/// <summary>
		/// Gets the type ID of MainFuse.
		/// </summary>
		public const string MainFuseId = "32373";
		/// <summary>
		/// Gets the type ID of Contactor.
		/// </summary>
		public const string ContactorId = "32374";

		/// <summary>
		/// Gets the always non existant type id
		/// </summary>
		public const string NullTypeId = "-1";

		#endregion Constants

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="ProductType"/> class.
		/// </summary>
		/// <param name="id">The type ID.</param>
		public ProductType(string id)
		{
			// A null id is rejected here, so Id, GetHashCode and Equals can rely on Id being
			// non-null.
			ValidationHelper.ValidateNonNullArgument(id, nameof(id));

			this.Id = id;
		}

		#endregion Construction

		#region Properties

		/// <summary>
		/// Gets the ID.
		/// </summary>
		public string Id { get; private set; }
		/// <summary>
		/// Gets the name.
		/// </summary>
		public string Name
		{
			get
			{
				// The name is not stored; each read asks DataSource.Instance, so it follows the
				// currently open data source.
				return DataSource.Instance.GetProductTypeName(this.Id);
			}
		}

		#endregion Properties

		#region Overrides

		/// <summary>
		/// Hash and equality use only Id, so two instances with the same Id act as one key in
		/// dictionaries and sets.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Id.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			// Returns false for null or for objects that are not a ProductType, because the
			// null-conditional gives null, which never equals the non-null Id.
			return ((obj as ProductType)?.Id == this.Id);
		}
		#endregion Overrides

		#region ISerializable

		public void Serialize(ISerializationData data)
		{
			// Only Id is written; Name is always looked up again after deserialization.
			data.Add(this.Id, nameof(this.Id));
		}

		#endregion ISerializable

		#region Activator

		/// <summary>
		/// Object creator for serialization / de-serialization.
		/// </summary>
		public class Activator : IObjectActivator
		{
			#region IObjectActivator

			/// <summary>
			/// False because CreateObject builds the whole object from Id, so FillProperties is
			/// never needed.
			/// </summary>
			public bool CanFillProperties { get { return false; } }
			public object CreateObject(IDeserializationData data)
			{
				var id = data.GetPropertyValue<string>(nameof(ProductType.Id), null);
				// An instance known to the data source is reused, so deserialized types match the
				// ones the data source hands out.
				var ret = DataSource.Instance.GetProductType(id);
				if (ret != null)
				{
					return ret;
				}
				// An unknown Id still gives a usable ProductType, whose Name is whatever the data
				// source returns for that Id.
				return new ProductType(id);
			}
			public void FillProperties(IDeserializationData data, object item)
			{
				throw new NotSupportedException();
			}
			#endregion IObjectActivator
		}
		#endregion
	}
}
