using System;

namespace LorsaRa.Common
{
    /// <summary>
    /// Holds a replaceable predicate that decides whether an item of type O is suitable.
    /// </summary>
    public interface ISuitable<O>
    {
        /// <summary>
        /// <para>Sets the is suitable.</para>
        /// <para>Recommended as virtual implementation in the child class.</para>
        /// </summary>
        Predicate<O> IsSuitable { get; set; }
    }
}
