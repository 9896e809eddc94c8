/*
 * Abstract Appearance whose subclasses supply a read-only, typed Value.
 */
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Data
{
    public abstract class ValueAppearance<T> : Appearance
    {
        public abstract T Value { get; }
    }
}
