/*
 * Base editor view model for a value-type model that navigates as a page rather than as a modal
 * window. Whenever Model changes to an M value, it calls FillValueProperties with
 * SkipValuePropertyChanged set to true for the duration, so derived property setters can check the
 * flag during the fill.
 */
using System.Collections.Generic;

using LorsaRa.Common.Properties;
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Common.MVVM
{
    public abstract class StructEditorViewModel<M> : SimpleViewModelBase<M>
        , IHaveAvailableProperties
        where M : struct
    {
        public StructEditorViewModel()
            :base()
        {
            this.NavigationConfiguration.NavigationType = NavigationType.Page;
        }

        protected bool SkipValuePropertyChanged { get; private set; }

        protected override void InitCommands()
        {

        }

        public abstract IEnumerable<IProperty> AvailableProperties { get; }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            // A newValue that is not an M, such as null, skips the fill.
            if (propertyName == ModelProperty.Name && newValue is M)
            {
                this.SkipValuePropertyChanged = true;
                FillValueProperties((M)newValue);
                this.SkipValuePropertyChanged = false;
            }
        }

        protected abstract void FillValueProperties(M value);
    }
}
