using System;

namespace LorsaRa.Common.Factories
{
    /// <summary>
    /// Creates an object of the indicated type.
    /// </summary>
    public interface IFactory : INameDescription
    {
        /// <summary>
        /// Indicates wether the factory supports the creation of an object or not.
        /// </summary>
        bool CanCreateObject { get; }
        /// <summary>
        /// Gets the type of the object created.
        /// </summary>
        Type ObjectType { get; }

        /// <summary>
        /// Ranks this factory against others for the same type; how the rank is read is left to
        /// callers.
        /// </summary>
        int Preference { get; }

        /// <summary>
        /// Creates an object of the specified type.
        /// </summary>
        /// <returns>The newly created object.</returns>
        object CreateObject();
    }

    /// <summary>
    /// Creates an object of the indicated generic type.
    /// </summary>
    /// <typeparam name="T">The type of the object that this factory creates.</typeparam>
    public interface IFactory<out T> : IFactory
    {
        /// <summary>
        /// Creates an object of the generic type.
        /// </summary>
        /// <returns>The newly created object.</returns>
        new T CreateObject();
    }
}
