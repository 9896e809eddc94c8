/*
 * Joins several compatibilizers, held as children of a specification-areas group, into one check.
 */
using LorsaRa.Common.Specifications;

namespace LorsaRa.Common.Compatibility
{

    public class CompatibilizerGroup<C, I> : SpecificationAreasGroup<C>, ICompatibilizer<I> where C : ICompatibilizer<I>
    {
        public CompatibilizerGroup(C[] children)
            : base(children)
        {
            //
        }

        public virtual bool AreCompatible(I first, I second)
        {
            // A pair is compatible only if every child accepts it. The loop stops at the first
            // child that rejects it, and an empty group returns true.
            for (int index = 0; index < Children.Count; index++)
            {
                if (!Children[index].AreCompatible(first, second))
                {
                    return false;
                }
            }
            return true;
        }

        protected virtual bool GetAreCompatible(I first, I second)
        {
            return false;
        }
    }
}
