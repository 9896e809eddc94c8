/*
 * Builds an And group with one child condition per context. The nested ConditionCollection turns
 * each IContext<C> into a new condition from the factory, bound to that context through
 * WithContext. Changes to the collection, and to each child, are registered under "Children"
 * through RegisterSubChange. OnConditionsChanged keeps these per-child registrations in step as
 * conditions are added, removed or reset. Cloning builds a fresh collection from the current
 * contexts and factory, then wires it up again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Factories;
using System.Collections.Specialized;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.Conditions
{
    public class ContextualCondition<T, C> : ConditionGroupBase<T>, IContextualCondition<T, C>
    {
        private ConditionCollection _conditions;
        public ContextualCondition(
            IFactory<ICondition<T>> conditionFactory,
            IEnumerable<IContext<C>> contexts = null)
        {
            _conditions = new ConditionCollection(contexts, conditionFactory);

            // Name is copied from the factory only here; assigning a new factory later does not
            // change it.
            Name = _conditions.ConditionFactory.Name;

            RegisterConditionsChange();
        }

        public IFactory<ICondition<T>> ConditionFactory
        {
            get { return _conditions.ConditionFactory; }
            set
            {
                // Assigning the same factory instance is a no-op and raises no notification.
                if (ConditionFactory == value)
                    return;

                // The collection's setter rejects null, so a null factory throws before any
                // notification is raised.
                _conditions.ConditionFactory = value;
                OnPropertyChanged("ConditionFactory");
            }
        }

        #region IHaveContextsWritable<C> Members

        public IContext<C>[] Contexts
        {
            // Each read returns a new array.
            get { return _conditions.TypedItems.ToArray(); }
            set
            {
                // This is a reference comparison: a different array holding the same contexts is
                // still assigned and still notifies.
                if (_conditions.Items == value)
                    return;

                _conditions.Items = value;
                OnPropertyChanged("Contexts");
            }
        }

        #endregion

        protected override IEnumerable<ICondition<T>> ChildrenInternal
        {
            get  {  return _conditions; }
        }

        protected override LogicalMultaryOperators GetOperation()
        {
 	        return LogicalMultaryOperators.And;
        }


        protected override object DoClone(object context)
        {
            // The collection is replaced so the clone does not share this instance's collection or
            // its handlers.
            var contextual = base.DoClone(context) as ContextualCondition<T, C>;

            contextual._conditions = new ConditionCollection(this.Contexts, ConditionFactory);

            // The fresh collection has no subscribers yet, so the clone has to register them
            // itself.
            contextual.RegisterConditionsChange();

            return contextual;
        }

        private void RegisterConditionsChange()
        {
            _conditions.CollectionChanged += new NotifyCollectionChangedEventHandler(OnConditionsChanged);

            RegisterSubChange(true, _conditions, "Children");

            foreach (ICondition<T> condition in _conditions)
                RegisterChildChange(condition, true);
        }
        private void RegisterChildChange(object child, bool register)
        {
            RegisterSubChange(register, child, "Children");
        }
        private void OnConditionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A move changes no membership, so the existing registrations stay valid.
            if (e.Action == NotifyCollectionChangedAction.Move)
                return;

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A reset event carries no old items, so every current condition is registered
                // again.
                foreach (ICondition<T> condition in _conditions)
                    RegisterChildChange(condition, true);
            }
            else
            {
                // For a replace, old children are unregistered before new ones are registered.
                if (e.OldItems != null)
                    foreach (object child in e.OldItems)
                        RegisterChildChange(child, false);

                if (e.NewItems != null)
                    foreach (object child in e.NewItems)
                        RegisterChildChange(child, true);
            }
        }

        class ConditionCollection : TranslatingObservableCollection<IContext<C>, ICondition<T>>
        {
            private IFactory<ICondition<T>> _conditionFactory;

            public ConditionCollection(IEnumerable<IContext<C>> items, IFactory<ICondition<T>> conditionFactory)
                : base(null)
            {
                // The factory is set before Items so it is available when TranslateItem runs for
                // the initial contexts.
                ConditionFactory = conditionFactory;
                Items = items;
            }

            public IFactory<ICondition<T>> ConditionFactory
            {
                get { return _conditionFactory; }
                set
                {
                    ValidationHelper.ValidateNonNullArgument(value, "ConditionFactory");
                    _conditionFactory = value;
                }
            }

            public override ICondition<T> TranslateItem(IContext<C> item)
            {
                // Each context gets its own newly created condition; none is shared between
                // contexts.
                ICondition<T> condition = _conditionFactory.CreateObject();
                return condition.WithContext(item, true);
            }
        }
    }
}
