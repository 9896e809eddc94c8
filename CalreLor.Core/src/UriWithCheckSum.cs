using System;
using LorsaRa.Common;
using LorsaRa.Common.XML;

namespace CalreLor.Core
{
	/// <summary>
	/// Defines an external file through relative path.
	/// </summary>
	public class UriWithCheckSum : IUri
	{
		string _checkSum;
		Uri _uri;

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="checkSum">The check sum.</param>
		/// <param name="uri">The uri relative path.</param>
		public UriWithCheckSum(string checkSum, Uri uri)
		{
			_checkSum = checkSum;
			_uri = uri;
		}

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="checkSum">The check sum.</param>
		/// <param name="relativePath">The relative path.</param>
		public UriWithCheckSum(string checkSum, string relativePath)
		{
			_checkSum = checkSum;
			_uri = new Uri(relativePath, UriKind.RelativeOrAbsolute);
		}

		/// <summary>
		/// Gets the check sum.
		/// </summary>
		public string CheckSum { get { return _checkSum; } }

		/// <summary>
		/// Gets a value.
		/// </summary>
		#region IValue<Uri> Members

		public Uri Value
		{
			get { return _uri; }
		}

		#endregion

		/// <summary>
		/// Gets a value or default if no value exists.
		/// </summary>
		/// <param name="defaultValue">The default.</param>
		public Uri GetValue(Uri defaultValue)
		{
			return _uri;
		}

		/// <summary>
		/// Clones this instance.
		/// </summary>
		#region ICloneable Members

		public object Clone()
		{
			return this;	//immutable object
		}

		#endregion

		/// <summary>
		/// Gets an hash code of the object.
		/// </summary>
		public override int GetHashCode()
		{
			return _uri.GetHashCode();
		}

		/// <summary>
		/// Determines whether the specified object is equal to this instance.
		/// </summary>
		/// <param name="obj">Another object to compare to.</param>
		/// <returns><c>true</c> if the specified object is equal to this instance; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			UriWithCheckSum other = obj as UriWithCheckSum;
			return other != null && other._uri == _uri;
		}

		/// <summary>
		/// Serializes this instance over the specified serialization data.
		/// </summary>
		#region ISerializable Members

		public void Serialize(ISerializationData data)
		{
			data.AddReferenceType<string>(_uri.OriginalString, "Uri");
			data.AddReferenceType<string>(_checkSum, "CheckSum");
		}

		#endregion

		#region IObjectActivator Members

		public class Activator : IObjectActivator
		{
			#region IObjectActivator Members

			/// <summary>
			/// Whether the properties have to be filled (<see cref="M:IObjectActivator.FillProperties"/>)
			/// </summary>
			public bool CanFillProperties
			{
				get { return false; }
			}

			/// <summary>
			/// Creates the item.
			/// </summary>
			/// <param name="data">The data.</param>
			/// <returns>The item instance.</returns>
			public object CreateObject(IDeserializationData data)
			{
				return new UriWithCheckSum(data.GetPropertyValue("CheckSum", (string)null), data.GetPropertyValue<string>("Uri", null));
			}

			/// <summary>
			/// Fills the properties of the item.
			/// </summary>
			/// <param name="data">The data.</param>
			/// <param name="item">The item instance.</param>
			public void FillProperties(IDeserializationData data, object item)
			{
			}

			#endregion
		}

		#endregion
	}
}
