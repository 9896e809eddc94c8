/*
 * Abstract base that rejects null qualities, lets subclasses decide support in DoCanConvert and do
 * the work in DoConvert. Convert throws ArgumentException for an unsupported pair before DoConvert
 * runs.
 */
using System;
using System.Linq;

namespace LorsaRa.Common.Qualities
{
	public abstract class Converter<T> : IConverter<T>
	{
		protected Converter()
		{
		}

		protected abstract bool DoCanConvert(IQuality source, IQuality target);

		public bool CanConvert(IQuality source, IQuality target)
		{
			ValidationHelper.ValidateNonNullArgument(source, nameof(source));
			ValidationHelper.ValidateNonNullArgument(target, nameof(target));

			return DoCanConvert(source, target);
		}

		protected abstract T DoConvert(T value, IQuality source, IQuality target);

		public T Convert(T value, IQuality source, IQuality target)
		{
			if (!CanConvert(source, target))
			{
				throw new ArgumentException($"Cannot convert value {value} from quality {source} to {target}.", nameof(target));
			}

			return DoConvert(value, source, target);
		}
	}
}
