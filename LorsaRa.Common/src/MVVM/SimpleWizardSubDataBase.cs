/*
 * Base for a page view model belonging to a wizard of type T: it requires and keeps the parent
 * wizard, registers no commands, and lists ParentData among its available properties.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Factories;
using LorsaRa.Common.Properties;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.UserSettings;
using System.Collections.Generic;

namespace LorsaRa.Common.MVVM
{
    internal class WizardSubDataBase
    {
        public WizardSubDataBase()
        {

        }
    }

    public abstract class SimpleWizardSubDataBase<T> : SimpleViewModelBase<object>
        , IHaveAvailableProperties
        where T : SimpleWizardDataBase
    {
        public static readonly IProperty ParentDataProperty = PropertyDefinitions.Helper.PropertyOf<SimpleWizardSubDataBase<T>>(nameof(ParentData));

        #region Fields
        private T _parentData;
        #endregion

        /// <summary>
        /// The parent must not be null, and it stays fixed because ParentData has no setter.
        /// </summary>
        public SimpleWizardSubDataBase(T parentData)
            :base()
        {
            ValidationHelper.ValidateNonNullArgument(parentData, nameof(parentData));
            _parentData = parentData;
        }
        protected override void InitCommands()
        {

        }


        #region Properties
        /// <summary>
        /// Yields only ParentDataProperty; overrides can add their own properties.
        /// </summary>
        public virtual IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return ParentDataProperty;
            }
        }

        public T ParentData { get { return _parentData; } }
        #endregion

    }

}
