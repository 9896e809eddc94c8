using System;
using System.Resources;
using LorsaRa.Common.Collections;
using LorsaRa.Physics.Properties;

namespace LorsaRa.Physics
{
    /// <summary>
    /// Represents a dynamic property that can reference a (language dependent) 
    /// value of a resource file.
    /// </summary>
    /// <typeparam name="T">
    /// Type of the dynamic property.
    /// </typeparam>
    /// <example>
    /// <code>
    /// <![CDATA[
    /// Note that the first letter of the name of a ResourceValue dynamic 
    /// property is always <c>!</c> (exclamation mark).
    /// 
    /// Assume there is the following resource entry in the resource file 
    /// <c>UnitType.resx</c>:
    /// 
    /// <data name="Length">
    ///   <value>Länge</value>
    /// </data>
    /// 
    /// Then it would be possible to write:
    /// 
    /// foreach (IHaveDynamicProperties value in _world.Objects)
    ///     if (value.DynamicProperties.ContainsProperty("!Name"))
    ///         value.DynamicProperties["!Name"] = 
    ///             ((ResourceValue<string>)value.DynamicProperties["!Name"]).Value;
    /// ]]>
    /// </code>
    /// </example>
    public class ResourceValue<T> : ResourceValueBase<T>
    {
        /// <summary>
        /// Creates a new instance of the ResourceValue class.
        /// </summary>
        /// <param name="name">
        /// The resource name.
        /// </param>
        public ResourceValue(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Returns the physics resource manager.
        /// </summary>
        protected override ResourceManager ResourceManager
        {
            // Returning the physics assembly's resource manager here is what makes a ResourceValue
            // look up its name in this library's resources; lookups then follow the culture rules
            // of ResourceManager.
            get { return Resources.ResourceManager; }
        }

        /// <summary>
        /// Value of the named resource: from the physics resources, else from every registered
        /// resource set.
        /// </summary>
        public static T GetValue(string name)
        {
            object value = Resources.ResourceManager.GetObject(name);
            return value != null ? (T)value : Common.Collections.ResourceValue<T>.GetValue(name);
        }

        /// <summary>
        /// Activates the value.
        /// </summary>
        public new class Activator : ResourceValueBase<T>.Activator
        {
            /// <summary>
            /// Creates an instance of the ResourceValue class.
            /// </summary>
            /// <param name="name">The resource name.</param>
            protected override ResourceValueBase<T> DoCreateObject(string name)
            {
                // The activator must build this derived type, not the base type, so that values
                // created by name keep resolving through the physics resource manager. Hiding the
                // base Activator with "new" lets callers pick this subclass explicitly.
                return new ResourceValue<T>(name);
            }
        }
    }
}
