using System;
using System.Linq;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Contexts;
using System.Collections.Generic;

namespace LorsaRa.Common.Qualities
{
	/// <summary>
	/// A quality modifier with a single quality and name defined by context.
	/// </summary>
	/// <typeparam name="T">Type of values.</typeparam>
	public abstract class SingleQualityModifier<T> : QualityModifier<T>, ISingleQualityModifier<T>
	{
		/// <summary>
		/// Creates a new quality modifier.
		/// </summary>
		/// <param name="quality">The quality ob which to apply the modifier.</param>
		/// <param name="defaultValue">Default value of quantitys of the modified quality.</param>
		/// <param name="containment">Containment for this quality.</param>
		/// <param name="baseContext">Context this is defined by.</param>
		/// <param name="context">Context of this quality.</param>
		/// <remarks>It is not recommended to give a value for <paramref name="baseContext"/> and to leave <paramref name="context"/> null.</remarks>
		public SingleQualityModifier(IQuality<T> quality, T defaultValue, IContainment<T> containment, IContextWithShortcut<Guid> context = null, IContextWithShortcut<Guid> baseContext = null)
			: base(new[] { quality }, defaultValue, containment, context, baseContext) { }

		/// <summary>
		/// Initializer for deserialization.
		/// </summary>
		/// <param name="defaultValue">Default value of quantitys of the modified quality.</param>
		/// <param name="containment">Containment for this quality.</param>
		protected SingleQualityModifier(T defaultValue, IContainment<T> containment)
			: base(defaultValue, containment) { }

		/// <summary>
		/// The quality, on which to apply the modifier.
		/// </summary>
		public IQuality<T> Quality { get { return Qualities.First(); } }

		/// <summary>
		/// If the context will be changed by modifying.
		/// </summary>
		public override bool ChangesContext => Quality.Context != Context; //intentional object comparison

		/// <summary>
		/// Gets the name for the specified contexts.
		/// </summary>
		/// <param name="contexts">The contexts, for which the name should be returned.</param>
		/// <returns>The name.</returns>
		public sealed override string GetName(IEnumerable<IContextWithShortcut<Guid>> contexts) { return GetName(contexts.First()); }

		/// <summary>
		/// Gets the shortcut for the specified contexts.
		/// </summary>
		/// <param name="contexts">The contexts, for which the shortcut should be returned.</param>
		/// <returns>The shortcut.</returns>
		public sealed override string GetShortcut(IEnumerable<IContextWithShortcut<Guid>> contexts) { return GetShortcut(contexts.First()); }

		/// <summary>
		/// Tests, if the given qualities can be created.
		/// </summary>
		/// <param name="qualities">The qualities to test for.</param>
		/// <exception cref="UnsupportedKindException">The qualities given are not of a supported kind.</exception>
		/// <exception cref="UnsupportedArgumentException"><paramref name="qualities"/> does not contain 1 elements.</exception>
		protected override void Validate(IEnumerable<IQuality> qualities)
		{
			// The count rule only requires at least one quality; extra ones are accepted but
			// ignored, as Quality and every GetName, GetShortcut and GetDescription overload use
			// only the first.
			base.Validate(qualities);
			ValidationHelper.ValidateArgument(qualities.Count(), 1, ComparisonOperators.GreaterOrEqual, "qualities.Count");
		}

		/// <summary>
		/// Gets the name for the given contexts.
		/// </summary>
		/// <param name="context">The context, for which the name should be returned.</param>
		/// <returns>The name.</returns>
		protected abstract string GetName(IContextWithShortcut<Guid> context);

		/// <summary>
		/// Gets the description for the given context.
		/// </summary>
		/// <param name="context">The context, for which the description should be returned.</param>
		/// <returns>The description.</returns>
		protected virtual string GetDescription(IContextWithShortcut<Guid> context)
		{
			// Returning null means this modifier adds no description of its own unless a subclass
			// overrides this.
			return null;
		}

		/// <summary>
		/// Gets the description for the specified contexts.
		/// </summary>
		/// <param name="contexts">The contexts, for which the description should be returned.</param>
		/// <returns>The description.</returns>
		public sealed override string GetDescription(IEnumerable<IContextWithShortcut<Guid>> contexts) { return GetDescription(contexts.First()); }

		/// <summary>
		/// Gets the shortcut for the given context.
		/// </summary>
		/// <param name="context">The context, for which the shortcut should be returned.</param>
		/// <returns>The shortcut.</returns>
		protected abstract string GetShortcut(IContextWithShortcut<Guid> context);
	}
}
