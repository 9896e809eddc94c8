/*
 * Binds the generic resource value base to this assembly's resource manager, and its Activator
 * recreates a value from its resource name.
 */
namespace LorsaRa.Data
{
    using LorsaRa.Common;
    using LorsaRa.Common.Collections;
    using System;
    using System.Resources;

    public class ResourceValue<T> : ResourceValueBase<T>
    {
        public class Activator : ResourceValueBase<T>.Activator
        {
            protected override ResourceValueBase<T> DoCreateObject(string name)
            {
                return new ResourceValue<T>(name);
            }
        }

        public ResourceValue(string name)
            : base(name)
        {
        }

        protected override ResourceManager ResourceManager
        {
            get
            {
                // Resource names are looked up in this assembly's Properties.Resources.
                return Properties.Resources.ResourceManager;
            }
        }
    }
}
