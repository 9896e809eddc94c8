/*
 * Pairs a URI with a checksum string and round-trips both through the XML serialization layer.
 * Serialize writes the URI's original text and the checksum under named properties, and the nested
 * Activator rebuilds an instance from them.
 */
using System;
using LorsaRa.Common.XML;

namespace LorsaRa.Common
{
	public class UriWithCheckSum : IUri, IValue<Uri>, ICloneable, ISerializable
	{
		private string _checkSum;
		private Uri _uri;

		public UriWithCheckSum(string checkSum, Uri uri)
		{
			_checkSum = checkSum;
			_uri = uri;
		}

		public UriWithCheckSum(string checkSum, string relativePath)
		{
			_checkSum = checkSum;
			// RelativeOrAbsolute lets the text from OriginalString parse back in either form; a
			// null or malformed string makes the Uri constructor throw.
			_uri = new Uri(relativePath, UriKind.RelativeOrAbsolute);
		}

		public string CheckSum
		{
			get { return _checkSum; }
		}

		public Uri Value
		{
			get { return _uri; }
		}

		public Uri GetValue(Uri defaultValue)
		{
			return _uri;
		}

		public object Clone()
		{
			return this;
		}

		/// <summary>
		/// Only the URI takes part in hashing and equality, so instances with different checksums
		/// compare equal.
		/// </summary>
		public override int GetHashCode()
		{
			return _uri.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return (obj is UriWithCheckSum u) && u._uri == _uri;
		}

		public void Serialize(ISerializationData data)
		{
			// These property names must match the ones Activator.CreateObject reads.
			data.AddReferenceType<string>(_uri.OriginalString, "Uri");
			data.AddReferenceType<string>(_checkSum, "CheckSum");
		}

		public class Activator : IObjectActivator
		{
			public bool CanFillProperties
			{
				get { return false; }
			}

			public object CreateObject(IDeserializationData data)
			{
				return new UriWithCheckSum(
					data.GetPropertyValue<string>("CheckSum", null),
					data.GetPropertyValue<string>("Uri", null));
			}

			public void FillProperties(IDeserializationData data, object item)
			{
				throw new NotSupportedException();
			}
		}
	}
}
