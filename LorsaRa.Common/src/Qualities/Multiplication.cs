using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Contexts;

namespace LorsaRa.Common.Qualities
{
    /// <summary>
    /// Quality that is a multiplication of two or more other qualities.
    /// </summary>
    public class Multiplication<T>
        : QualityModifier<T>
    {
        #region Const

        private readonly static Guid s_id = new Guid("{53F50887-4453-4457-8959-F87CB10F30A7}");

        #endregion

        #region Construction / Destruction

        /// <summary>
        /// Constructor.
        /// </summary>
        public Multiplication(IEnumerable<IQuality<T>> qualities, T defaultValue
            , IContainment<T> containment, IContextWithShortcut<Guid> context = null
            , IContextWithShortcut<Guid> baseContext = null)
            : base(qualities, defaultValue, containment, context, baseContext)
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Determines whether the modifier changes the context.
        /// </summary>
        public override bool ChangesContext { get { return true; } }

        /// <summary>
        /// Calculates the name of modified context.
        /// </summary>
        /// <param name="contexts">
        /// The collection of Context that shall be modified by the modified Containment.
        /// </param>
        /// <returns>The name of the modified context.</returns>
        public override string GetName(IEnumerable<IContextWithShortcut<Guid>> contexts)
        {
            return contexts.ToText(c => c.Name, " ∙ ");
        }

        /// <summary>
        /// Calculates the shortcut of modified context.
        /// </summary>
        /// <param name="contexts">
        /// The collection of Context that shall be modified by the modified Containment.
        /// </param>
        /// <returns>The shortcut of the modified context.</returns>
        public override string GetShortcut(IEnumerable<IContextWithShortcut<Guid>> contexts)
        {
            return contexts.ToText(c => c.Shortcut, " ∙ ");
        }

        #endregion

        #region Protected Overrides

        /// <summary>
        /// Id of the modification context.
        /// </summary>
        /// <returns>Modification Id</returns>
        protected override Guid ContextId { get { return s_id; } }

        /// <summary>
        /// Valdates the core arguments for the constructor.
        /// </summary>
        /// <param name="qualities">The qualities to multiply.</param>
        protected override void Validate(IEnumerable<IQuality> qualities)
        {
            base.Validate(qualities);
            // A multiplication requires at least two factors; fewer than two throws.
            ValidationHelper.ValidateArgument(qualities.Count(), 2, ComparisonOperators.GreaterOrEqual, "qualities.Count");
        }

        #endregion

        #region Converter

        /// <summary>
        /// Converts a value of a multiplicator quality to another one.
        /// </summary>
        public abstract class Converter
            : QualityModifierConverter<Multiplication<T>, T>
        {
            /// <summary>
            /// Method should convert the multiplication modifiecation in collection of sources
            /// to the multiplication modification in collection of targets.
            /// </summary>
            /// <param name="value">
            /// Value to convert.
            /// </param>
            /// <param name="sources">
            /// Source qualities.
            /// </param>
            /// <param name="targets">
            /// Target qualities.
            /// </param>
            /// <param name="sourceModifier">
            /// Multiplication modifier representing the multiplication modification where the converter can convert from.
            /// </param>
            /// <param name="targetModifier">
            /// Multiplication modifier representing the multiplication modification where the converter can convert to.
            /// </param>
            /// <returns>Converted value.</returns>
            protected override T Convert(T value
                , IList<IQuality<T>> sources, IList<IQuality<T>> targets
                , Multiplication<T> sourceModifier, Multiplication<T> targetModifier)
            {
                // Each factor is converted starting from one, so the product of the factors
                // becomes the overall scale; for example, km to m and h to s give 1000 × 3600.
                var convertedValue = s_one;

                // This loop relies on sources and targets having the same count and matching
                // order.
                for (int i = sources.Count - 1; i >= 0; i--)
                {
                    var s = sources[i];
                    var t = targets[i];
                    convertedValue = ConvertUnmodified(convertedValue, s, t);
                }
                // The accumulated factor is applied once to the input value.
                value = Multiply(convertedValue, value);

                return value;
            }
        }

        #endregion
    }
}
