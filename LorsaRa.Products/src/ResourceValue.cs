using LorsaRa.Common.Collections;
using LorsaRa.Common.Factories;
using System.Resources;

namespace LorsaRa.Products
{
    /// <summary>
    /// ResourceValue looks up the value of the specified type in the resources of this assembly.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ResourceValue<T> : ResourceValueBase<T>
    {
        #region Construction

        public ResourceValue(string name) : base(name) { }

        #endregion

        public class Activator : ResourceValueBase<T>.Activator
        {
            #region Methods

            /// <summary>
            /// Called by the base activator with the resource name read back from serialized data.
            /// </summary>
            protected override ResourceValueBase<T> DoCreateObject(string name)
            {
                return new ResourceValue<T>(name);
            }

            #endregion
        }

        #region Methods

        /// <summary>
        /// Value of the named resource: from these resources, else from every registered resource set.
        /// </summary>
        public static T GetValue(string name)
        {
            object value = LorsaRa.Products.Properties.Resources.ResourceManager.GetObject(name);
            return value != null ? (T)value : Common.Collections.ResourceValue<T>.GetValue(name);
        }

        /// <summary>
        /// Lookups go to this assembly's resources, not those of the base class's assembly.
        /// </summary>
        protected override ResourceManager ResourceManager
        {
            get { return LorsaRa.Products.Properties.Resources.ResourceManager; }
        }

        #endregion
    }
}
