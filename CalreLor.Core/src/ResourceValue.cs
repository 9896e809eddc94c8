using LorsaRa.Common.Collections;
using System.Collections.Generic;
using System.Resources;

namespace CalreLor.Core
{
    /// <summary>
    /// ResourceValue looks up the value of the specified type in the resources of this assembly.
    /// </summary>
    public class ResourceValue<T> : ResourceValueBase<T>
    {
        public ResourceValue(string name) : base(name) { }

        public class Activator : ResourceValueBase<T>.Activator
        {
            protected override ResourceValueBase<T> DoCreateObject(string name)
            {
                return new ResourceValue<T>(name);
            }
        }

        /// <summary>
        /// Keys shown as they are; shared with every registered resource set.
        /// </summary>
        public static HashSet<string> IgnoredResourceKeys
        {
            get { return LorsaRa.Common.Collections.ResourceValue<T>.IgnoredResourceKeys; }
        }

        /// <summary>
        /// Value of the named resource: from the registered resource sets (the translations), else from these resources.
        /// </summary>
        public static T GetValue(string name)
        {
            T value = LorsaRa.Common.Collections.ResourceValue<T>.GetValue(name);
            return value != null ? value : (T)Properties.Resources.ResourceManager.GetObject(name);
        }

        public static void AddResourceSet(ResourceManager resourceManager)
        {
            LorsaRa.Common.Collections.ResourceValue<T>.AddResourceSet(resourceManager);
        }

        public static void AddResourceSet(string key, ResourceManager resourceManager)
        {
            LorsaRa.Common.Collections.ResourceValue<T>.AddResourceSet(key, resourceManager);
        }

        public static void ClearResourceSets()
        {
            LorsaRa.Common.Collections.ResourceValue<T>.ClearResourceSets();
        }

        protected override ResourceManager ResourceManager
        {
            get { return Properties.Resources.ResourceManager; }
        }
    }
}
