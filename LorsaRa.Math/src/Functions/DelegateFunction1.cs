/*
 * Adapters that turn a delegate of one or two arguments into a function object. Evaluation just
 * invokes the delegate, and an optional factory supplies the domain containment. The delegate is
 * required at construction. A null factory falls back to the base class's full interval.
 */
using LorsaRa.Common;
using LorsaRa.Common.Containments;
using System;

namespace LorsaRa.Math.Functions
{
    public class DelegateFunction1<P, R> : Function1<P, R>
    {
        private Func<P, R> _function;
        private Func<IContainment<P>> _createDomain;

        public DelegateFunction1(Func<P, R> function, Func<IContainment<P>> createDomain = null)
        {
            // The delegate is checked here so that DoEvaluate never has to handle a null function.
            ValidationHelper.ValidateNonNullArgument(function, nameof(function));
            _function = function;
            _createDomain = createDomain;
        }

        public Func<P, R> Function => _function;

        protected override R DoEvaluate(P parameter)
        {
            return _function(parameter);
        }

        /// <summary>
        /// The base class builds its domain sequence with an iterator, so this factory runs each
        /// time that sequence is enumerated, which can happen on every Domain read.
        /// </summary>
        protected override IContainment<P> CreateDomain1()
        {
            return _createDomain == null
                ? base.CreateDomain1()
                : _createDomain();
        }
    }

    public class DelegateFunction2<P, R> : Function2<P, R>
    {
        private Func<P, P, R> _function;
        private Func<IContainment<P>> _createDomain;

        public DelegateFunction2(Func<P, P, R> function, Func<IContainment<P>> createDomain = null)
        {
            ValidationHelper.ValidateNonNullArgument(function, nameof(function));
            _function = function;
            _createDomain = createDomain;
        }

        public Func<P, P, R> Function => _function;

        protected override R DoEvaluate(P parameter1, P parameter2)
        {
            return _function(parameter1, parameter2);
        }

        /// <summary>
        /// The two-parameter base also describes its domain with a single containment, so this
        /// override has the same shape as the one-parameter version.
        /// </summary>
        protected override IContainment<P> CreateDomain1()
        {
            return _createDomain == null
                ? base.CreateDomain1()
                : _createDomain();
        }
    }
}
