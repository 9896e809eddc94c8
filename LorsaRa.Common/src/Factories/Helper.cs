/*
 * Extension helpers for factories: untyped views of typed factories, clone factories built from an
 * existing instance, and registration with the per-type provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Common.Factories
{
    public static class Helper
    {
        public static IFactory Untyped<T>(this IFactory<T> factory) where T : class
        {
            IFactory f = factory is null ? new DelegateFactory<object>(factory.Name, () => factory.CreateObject(), factory.Description) : factory;
            return f;
        }

        public static IEnumerable<IFactory> Untyped<T>(this IEnumerable<IFactory<T>> factories) where T : class 
        {
            return from f in factories select Untyped(f);
        }

        public static CloneFactory<T> ToCloneFactory<T>(this T instance, string name, string description = null) 
            where T : class, ICloneable
        {
            return new CloneFactory<T>(instance, name, description);
        }

        /// <summary>
        /// Takes the factory's name and description from the instance itself.
        /// </summary>
        public static CloneFactory<T> ToCloneFactory<T>(this T instance) where T : class, ICloneable, INameDescription
        {
            return new CloneFactory<T>(instance, instance.Name, instance.Description);
        }

        /// <summary>
        /// Adds the factory to FactoryProvider&lt;T&gt;.Instance only when it is not already
        /// present, so repeated registration is harmless; the list then mirrors it into the untyped
        /// provider.
        /// </summary>
        public static void Register<T>(this IFactory<T> factory)
        {
            var factories = FactoryProvider<T>.Instance.Factories;
            if (factories.Contains(factory) == false)
                factories.Add(factory);
        }
    }
}
