/*
 * Base for function objects evaluated on an array of parameters. Evaluate forwards to the
 * subclass's DoEvaluate, and Domain supplies one containment per parameter. The domain comes from
 * the overridable CreateDomain on first read and is cached. _domainIsNull records a null result so
 * that it is not rebuilt on every read. Subclasses call RecreateDomain when something their domain
 * depends on changes.
 */
using LorsaRa.Common.Containments;
using LorsaRa.Common.Events;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Math.Functions
{
    public abstract class Function<TParameter, TResult> : NotifyPropertyChange, IFunction<TParameter, TResult>
    {
        private IEnumerable<IContainment<TParameter>> _domain;
        private bool _domainIsNull;

        public abstract IInterval<int> ValidParameterCount { get; }

        public IEnumerable<IContainment<TParameter>> Domain
        {
            get
            {
                // Both fields are needed because a null _domain alone cannot tell "not built yet"
                // apart from "built and null".
                if ((_domain == null) && (!_domainIsNull))
                    RecreateDomain(false);
                return _domain;
            }
        }

        public TResult Evaluate(TParameter[] parameters)
        {
            return DoEvaluate(parameters);
        }

        protected abstract TResult DoEvaluate(TParameter[] parameters);

        protected virtual IEnumerable<IContainment<TParameter>> CreateDomain()
        {
            // Only the lower bound of the accepted count is used. For example, a range of 2 to 5
            // parameters yields two full intervals, and a lower bound of zero or less yields no
            // domain.
            int count = ValidParameterCount.FromValue;

            if (count <= 0)
                return null;

            return Enumerable
                .Repeat((IContainment<TParameter>)Interval<TParameter>.Full, count);
        }

        protected void RecreateDomain(bool firePropertyChangedEvent)
        {
            _domain = CreateDomain();
            _domainIsNull = _domain == null;
            if (firePropertyChangedEvent)
                OnPropertyChanged("Domain", null, null);
        }

        protected override object DoClone(object context)
        {
            Function<TParameter, TResult> result = base.DoClone(context) as Function<TParameter, TResult>;
            // Clearing the copied reference lets the clone build its own domain on a later read
            // instead of reusing the original's sequence.
            result._domain = null;
            return result;
        }
    }
}
