/*
 * Marks a quality value as a difference rather than an absolute reading. It changes context, names
 * itself with the localized Difference suffix and prefixes the shortcut with ∆ unless the context
 * is a quality. Its nested Converter drops any offset when converting.
 */
using System;
using LorsaRa.Common.Properties;

namespace LorsaRa.Common.Qualities
{
	public class Difference<T>
		: SingleQualityModifier<T>
	{
		private static readonly Guid s_id = new Guid("{55DF1342-C5C1-4598-B511-FFEB2BF79AFC}");

		public Difference(IQuality<T> quality, T defaultValue, LorsaRa.Common.Containments.IContainment<T> containment, LorsaRa.Common.Contexts.IContextWithShortcut<Guid> context = null, LorsaRa.Common.Contexts.IContextWithShortcut<Guid> baseContext = null)
			: base(quality, defaultValue, containment, context, baseContext)
		{
		}

		public override bool ChangesContext => true;
		protected override Guid ContextId => s_id;

		protected override string GetName(LorsaRa.Common.Contexts.IContextWithShortcut<Guid> context)
			=> $"{context.Name} - {Resources.Difference}";

		protected override string GetShortcut(LorsaRa.Common.Contexts.IContextWithShortcut<Guid> context)
			=> context is IQuality ? context.Shortcut : $"∆{context.Shortcut}";

		public abstract class Converter
			: SingleQualityModifierConverter<Difference<T>, T>
		{
			protected abstract T Minus(T v1, T v2);

			/// <summary>
			/// Scales by the slope of the underlying conversion: the images of default(T) and s_one
			/// are subtracted. For example, a map v -&gt; 1.8v + 32 gives 32 and 33.8 if s_one is
			/// one, a slope of 1.8, so a difference of 10 becomes 18.
			/// </summary>
			protected override T ConvertUnmodified(T value, IQuality source, IQuality target)
			{
				var v0 = base.ConvertUnmodified(default(T), source, target);
				var v100 = base.ConvertUnmodified(s_one, source, target);
				var v100Minus0 = Minus(v100, v0);

				return Multiply(value, v100Minus0);
			}

			protected override T Convert(Difference<T> modifier, T value, bool direct)
			{
				return value;
			}
		}
	}
}
