/*
 * Factory that calls the supplied delegate on every CreateObject, so the delegate decides whether
 * objects are new or shared. A null delegate is rejected, and preference is passed to the base for
 * ordering.
 */
using System;

namespace LorsaRa.Common.Factories
{
    public class DelegateFactory<T> : Factory<T>
    {
        public DelegateFactory(string name, Func<T> createObjectMethod, string description = null, int preference = 1) 
            : base(name, description, preference)
        {
            ValidationHelper.ValidateNonNullArgument(createObjectMethod, nameof(createObjectMethod));
            CreateObjectMethod = createObjectMethod;
        }

        public Func<T> CreateObjectMethod { get; private set; }

        public override T CreateObject()
        {
            return CreateObjectMethod.Invoke();
        }
    }
}
