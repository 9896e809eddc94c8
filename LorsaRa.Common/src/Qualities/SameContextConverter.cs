namespace LorsaRa.Common.Qualities
{
	/// <summary>
	/// Converter for qualities having the same context (no matter which modifier has).
	/// </summary>
	/// <typeparam name="T">Type of the values.</typeparam>
	public abstract class SameContextConverter<T> : Converter<T>
	{
		/// <summary>
		/// Converts a value of source.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="source">The original quality.</param>
		/// <param name="target">The target quality.</param>
		/// <returns>The converted value.</returns>
		protected abstract T DoConvert(T value, IQuality<T> source, IQuality<T> target);

		/// <summary>
		/// Checks, if source can be converted into target.
		/// </summary>
		/// <param name="source">The original quality.</param>
		/// <param name="target">The target quality.</param>
		/// <returns>If <paramref name="source"/> can be converted into <paramref name="target"/>.</returns>
		protected sealed override bool DoCanConvert(IQuality source, IQuality target)
		{
			// Both casts must succeed before the typed overload is asked, so qualities with
			// another value type are never convertible here.
			var s = source as IQuality<T>;
			var t = target as IQuality<T>;
			return
				s != null &&
				t != null &&
				DoCanConvert(s, t);
		}

		/// <summary>
		/// Checks, if source can be converted into target.
		/// </summary>
		/// <param name="source">The original quality.</param>
		/// <param name="target">The target quality.</param>
		/// <returns>If both qualities have the same context.</returns>
		protected virtual bool DoCanConvert(IQuality<T> source, IQuality<T> target)
		{
			// Only the context decides; qualities sharing a context are accepted whatever modifier
			// they carry.
			return source.Context.Equals(target.Context);
		}

		/// <summary>
		/// Converts a value of source.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="source">The original quality.</param>
		/// <param name="target">The target quality.</param>
		/// <returns>The converted value.</returns>
		protected sealed override T DoConvert(T value, IQuality source, IQuality target)
		{
			// A failed cast passes null to the typed overload, so this relies on DoCanConvert
			// having been checked first.
			return DoConvert(value, source as IQuality<T>, target as IQuality<T>);
		}
	}
}
