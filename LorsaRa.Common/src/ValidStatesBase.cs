/*
 * Base for types that define a set of allowed states and give each one a display name.
 * GetStateName first validates the state against ValidStates and then calls DoGetStateName. By
 * default that formats the state with StateNameFormat, which is null unless overridden.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Events;

namespace LorsaRa.Common
{
    public abstract class ValidStatesBase<T> : NotifyPropertyChange, IValidStates<T>
    {
        protected virtual IMultiCulture<string> StateNameFormat
        {
            get { return null; }
        }

        public abstract IContainment<T> ValidStates { get; }

        public IName GetStateName(T state)
        {
            // Validating first means DoGetStateName overrides only receive states that ValidStates
            // contains.
            ValidationHelper.ValidateArgument(state, ValidStates, nameof(state));
            return DoGetStateName(state);
        }

        protected virtual IName DoGetStateName(T state)
        {
            return new MultiCultureContext<T>(state, new ValueFormatter(StateNameFormat, state));
        }

        protected void ValidateState(T state)
        {
            ValidationHelper.ValidateArgument(state, ValidStates, nameof(state));
        }
    }
}
