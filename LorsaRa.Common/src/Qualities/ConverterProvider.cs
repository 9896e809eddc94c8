/*
 * Looks up a converter for a pair of qualities among registered ones and caches each answer per
 * ordered pair. Get returns the identity converter for equal qualities, then tries the cache, then
 * a single converter that supports the pair, then a chain of direct converters. Adding converters
 * clears the cache, while Register writes into it directly for one or both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Common.Qualities
{
	public class ConverterProvider<T>
	{
		/// <summary>
		/// Shared instance; separately created instances keep their own lists and caches.
		/// </summary>
		public static readonly ConverterProvider<T> Instance = new ConverterProvider<T>();

		private List<IConverter<T>> _converters;
		private Dictionary<Tuple<IQuality, IQuality>, IConverter<T>> _foundConverters 
			= new Dictionary<Tuple<IQuality, IQuality>, IConverter<T>>();

		public ConverterProvider()
		{
			_converters = new List<IConverter<T>>();
		}

		public void AddConverters(params IConverter<T>[] converters)
		{
			foreach (var converter in converters)
			{
				if (!_converters.Contains(converter))
				{
					_converters.Add(converter);
				}
			}

			_foundConverters.Clear();
		}

		public void AddConverter(IConverter<T> converter)
		{
			if (!_converters.Contains(converter))
			{
				_converters.Add(converter);
				_foundConverters.Clear();
			}
		}

		public void Register(IQuality source, IQuality target, IConverter<T> converter)
		{
			ValidationHelper.ValidateNonNullArgument(converter, nameof(converter));
			if (!converter.CanConvert(source, target))
			{
				throw new ArgumentException($"Converter {converter} does not support conversion from quality {source} to {target}.", nameof(converter));
			}

			var key = Tuple.Create(source, target);
			_foundConverters[key] = converter;
			// A converter that also handles the reverse pair is cached under both keys.
			if (converter.CanConvert(target, source))
			{
				key = Tuple.Create(target, source);
				_foundConverters[key] = converter;
			}

			if (_converters != null && !_converters.Contains(converter))
			{
				_converters.Add(converter);
			}
		}

		public IConverter<T> Get(IQuality source, IQuality target, bool throwIfNoConverter = false)
		{
			ValidationHelper.ValidateNonNullArgument(source, nameof(source));
			ValidationHelper.ValidateNonNullArgument(target, nameof(target));
			if (source.Equals(target))
			{
				return IdentityConverter<T>.Instance;
			}

			var key = Tuple.Create(source, target);
			IConverter<T> res;
			// Cache lookup, search and store all run under one lock on the cache.
			lock (_foundConverters)
			{
				if (_foundConverters.TryGetValue(key, out res))
				{
					return res;
				}

				// SingleOrDefault throws InvalidOperationException if two or more converters
				// report support for the pair.
				res = _converters.SingleOrDefault(c => c.CanConvert(source, target));
				if (res == null)
				{
					res = ChainConverter<T>.Create(source, target, _converters.OfType<IDirectConverter<T>>());
				}

				// Misses are not cached, so an unsupported pair repeats the whole search on each
				// call.
				if (res != null)
				{
					_foundConverters[key] = res;
				}
			}

			if (throwIfNoConverter && res == null)
			{
				throw new ArgumentException($"Conversion from quality {source} to {target} is not supported.", nameof(target));
			}

			return res;
		}

		public bool CanConvert(IQuality source, IQuality target)
			=> Get(source, target) != null;

		public T Convert(T value, IQuality source, IQuality target)
			=> Get(source, target, true).Convert(value, source, target);
	}
}
