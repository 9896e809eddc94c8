/*
 * Brush that points to a resource by a non-null IUri, keeps the base defaults of opacity 1 and
 * depth test on, and serializes the uri under "Uri" after the base values.
 */
using LorsaRa.Common;
using LorsaRa.Common.XML;
using System;

namespace LorsaRa.Modelling.Materials
{
	public class ResourceBrush : Brush
	{
		private IUri _uri;

		public ResourceBrush(IUri uri)
		{
			ValidationHelper.ValidateNonNullArgument(uri, "uri");
			_uri = uri;
		}
		public IUri Uri => _uri;

		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);
			data.Add(_uri, "Uri", SerializationType.Unknown);
		}
	}
}
