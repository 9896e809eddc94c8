namespace LorsaRa.Common.Qualities
{
	/// <summary>
	/// Modifier converter.
	/// </summary>
	/// <typeparam name="M">The modifier type.</typeparam>
	/// <typeparam name="V">The value type of the qualities.</typeparam>
	public abstract class SingleQualityModifierConverter<M, V> : QualityModifierConverterBase<M, V>
		where M : class, ISingleQualityModifier<V>
	{
		/// <summary>
		/// Converts the value.
		/// </summary>
		/// <param name="modifier">Modifier.</param>
		/// <param name="value">Value to convert.</param>
		/// <param name="direct">If to convert from unmodified or to unmodified.</param>
		/// <returns>Converted value.</returns>
		protected abstract V Convert(M modifier, V value, bool direct);

		/// <summary>
		/// Checks, if source can be converted into target.
		/// </summary>
		/// <param name="source">The source quality.</param>
		/// <param name="target">The target quality.</param>
		/// <param name="sourceModifier">Modifier of source quality.</param>
		/// <param name="targetModifier">Modifier of target quality.</param>
		/// <returns>If <paramref name="source"/> can be converted into <paramref name="target"/>.</returns>
		protected override bool CanConvert(IQuality<V> source, IQuality<V> target, M sourceModifier, M targetModifier)
		{
			// The modifier that is present decides whether contexts are rebased; if both are null
			// this throws on targetModifier.
			bool rebase =
				sourceModifier != null ?
				sourceModifier.ChangesContext :
				targetModifier.ChangesContext;
			// A rebase is only possible between two modified qualities, since the modifier
			// relation must be known on both sides.
			if (rebase)
				if (sourceModifier == null || targetModifier == null)
					return false;
			// Each side is compared through its underlying quality, so the check delegates to
			// whatever converter handles the unmodified pair.
			if (rebase || sourceModifier != null)
				source = sourceModifier.Quality;
			if (rebase || targetModifier != null)
				target = targetModifier.Quality;
			return ConverterProvider<V>.Instance.CanConvert(source, target);
		}

		/// <summary>
		/// Converts the value.
		/// </summary>
		/// <param name="value">Value to convert.</param>
		/// <param name="source">The source quantify.</param>
		/// <param name="target">The targit quantity.</param>
		/// <param name="sourceModifier">Modifier of the source quantity.</param>
		/// <param name="targetModifier">Modifier of the target quantity.</param>
		/// <returns>Converted value.</returns>
		protected override V Convert(V value, IQuality<V> source, IQuality<V> target, M sourceModifier, M targetModifier)
		{
			// The source modifier wins in deciding rebase, matching CanConvert; a null
			// targetModifier together with a null sourceModifier throws.
			bool rebase;
			if (sourceModifier != null)
			{
				source = sourceModifier.Quality;
				rebase = sourceModifier.ChangesContext;
				// Without a context change the value is first taken back to the unmodified source
				// quality, then converted plainly.
				if (!rebase)
					value = Convert(sourceModifier, value, false);
			}
			else
				rebase = targetModifier.ChangesContext;
			if (targetModifier != null)
				target = targetModifier.Quality;
			if (rebase)
			{
				// On a rebase the factor for one unit is converted and modified, then multiplied
				// in; for example a factor of 1000 turns a value of 2 into 2000.
				var converted = ConvertUnmodified(s_one, source, target);
				if (targetModifier != null)
					converted = Convert(targetModifier, converted, false);
				value = Multiply(value, converted);
			}
			else
			{
				// Plain path: convert between unmodified qualities, then apply the target modifier
				// forward to reach the modified target.
				value = ConvertUnmodified(value, source, target);
				if (targetModifier != null)
					value = Convert(targetModifier, value, true);
			}
			return value;
		}
	}
}
