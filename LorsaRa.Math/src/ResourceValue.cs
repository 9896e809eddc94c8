/*
 * Binds resource-backed values of type T to this assembly's resource manager. GetValue builds a
 * new instance on each call and reads its Current value. The nested Activator creates instances by
 * name.
 */
using System;
using System.Resources;
using LorsaRa.Common.Collections;
using LorsaRa.Math.Properties;
namespace LorsaRa.Math
{
    public class ResourceValue<T> : ResourceValueBase<T>
    {
        public ResourceValue(string name)
            : base(name)
        { }

        /// <summary>
        /// The resource text of <paramref name="name"/> in the current culture.
        /// </summary>
        public static T GetValue(string name)
        {
            // The instance is used only to read Current and is not cached, so each call repeats
            // the lookup.
            return new ResourceValue<T>(name).Current;
        }

        /// <summary>
        /// Supplies the resource manager the base class reads from, which here is the LorsaRa.Math
        /// Properties resources.
        /// </summary>
        protected override ResourceManager ResourceManager
        { get { return Resources.ResourceManager; } }

        public new class Activator : ResourceValueBase<T>.Activator
        {
            protected override ResourceValueBase<T> DoCreateObject(string name)
            {
                return new ResourceValue<T>(name);
            }
        }
    }
}
