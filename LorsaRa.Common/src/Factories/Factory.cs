/*
 * Base class for named factories. It stores a name, description and preference and raises
 * property-change notifications through SetValue when they change, while subclasses supply only
 * CreateObject. The non-generic IFactory.CreateObject forwards to the typed one and returns the
 * result as object, so the untyped FactoryProvider can call any registered factory.
 */
using System;
using LorsaRa.Common.Events;

namespace LorsaRa.Common.Factories
{
    public abstract class Factory<T> : NotifyPropertyChange, IFactory<T>, IFactory, INameDescription
    {
        private string _name;
        private string _description;
        private int _preference;

        public abstract T CreateObject();

        public Factory(string name, string description = null, int preference = 1) 
        {
            ValidateName(name);
            _name = name;
            _description = description;
            _preference = preference;
        }

        public virtual bool CanCreateObject { get { return true; } }

        public string Name
        {
            get { return _name; }
            set
            {
                ValidateName(value);
                if (_name != value)
                    this.SetValue(nameof(Name), value, ref _name, false);
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                    this.SetValue(nameof(Description), value, ref _description, false);
            }
        }

        public Type ObjectType { get { return typeof(T); } }

        /// <summary>
        /// Lower preference sorts first when FactoryProvider.FactoriesFor is asked for ordered
        /// results.
        /// </summary>
        public int Preference
        {
            get { return _preference; }
            set
            {
                if (_preference != value)
                    this.SetValue(nameof(Preference), value, ref _preference, true);
            }
        }

        object IFactory.CreateObject()
        {
            return CreateObject();
        }

        /// <summary>
        /// Runs in both the constructor and the Name setter, so a null or empty name is refused
        /// before any change is stored.
        /// </summary>
        private void ValidateName(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("Name");
        }
    }
}
