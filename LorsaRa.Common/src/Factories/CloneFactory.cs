/*
 * Factory that produces objects by calling Clone on a stored prototype, so each CreateObject
 * returns whatever copy T's Clone makes; a null prototype is rejected at construction.
 */
using System;

namespace LorsaRa.Common.Factories
{
    public class CloneFactory<T> : Factory<T>
        where T : ICloneable
    {
        T _prototype;
        public CloneFactory(T prototype, string name, string description = null) : base(name, description)
        {
            ValidationHelper.ValidateNonNullArgument(prototype, nameof(prototype));
            _prototype = prototype;
        }

        public T Prototype { get { return _prototype; } }

        public override T CreateObject()
        {
            return (T)Prototype.Clone();
        }
    }
}
