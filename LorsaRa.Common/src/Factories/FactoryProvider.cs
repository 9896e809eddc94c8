/*
 * Registry of factories in two layers. Each FactoryProvider<T> has its own static Instance that
 * holds an observable list for T. Every factory added to or removed from such a list is mirrored
 * into the single untyped FactoryProvider.Instance. The untyped provider can then be queried
 * across all types, and it returns the factories whose object type is assignable to a requested
 * type.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.Factories
{
    public class FactoryProvider<T>
    {
        private List _factories = new List();

        public static FactoryProvider<T> Instance = new FactoryProvider<T>();

        public INotifyChangeList<IFactory<T>> Factories
        {
            get { return _factories; }
        }

        private class List : NotifyChangeList<IFactory<T>>
        {
            public List() : base(false)
            { }

            /// <summary>
            /// Only items that also implement the untyped IFactory are mirrored; Factory&lt;T&gt;
            /// implements it, so its subclasses are mirrored.
            /// </summary>
            protected override void OnItemContainmentChanged(int index, IFactory<T> item, bool added)
            {
                base.OnItemContainmentChanged(index, item, added);

                if (!(item is IFactory f))
                    return;

                if (added)
                    FactoryProvider.Instance.FactoriesInternal.Add(f);
                else
                    FactoryProvider.Instance.FactoriesInternal.Remove(f);
            }
        }
    }

    public class FactoryProvider
    {
        private List<IFactory> _factories = new List<IFactory>();

        public static FactoryProvider Instance = new FactoryProvider();

        public IEnumerable<IFactory> Factories
        {
            get { return _factories; }
        }

        /// <summary>
        /// Builds a new list, so callers get a snapshot. With ordered set, the list is sorted by
        /// ascending Preference, so preferences 3, 1, 2 come back as 1, 2, 3.
        /// </summary>
        public IEnumerable<IFactory> FactoriesFor(Type objectType, bool ordered = false)
        {
            List<IFactory> enumeration = new List<IFactory>();
            foreach (var f in _factories)
                if (objectType.IsAssignableFrom(f.ObjectType))
                    enumeration.Add(f);

            if (ordered)
                enumeration.Sort((a, b) => a.Preference.CompareTo(b.Preference));

            return enumeration;
        }

        public bool RemoveFactoriesFor(Type objectType)
        {
            return _factories.Remove(f => objectType.IsAssignableFrom(f.ObjectType));
        }

        public bool RemoveFactories(Predicate<IFactory> predicate)
        {
            return _factories.Remove(f => predicate(f));
        }

        public void Clear()
        {
            _factories.Clear();
        }

        internal IList<IFactory> FactoriesInternal
        {
            get { return _factories; }
        }
    }
}
