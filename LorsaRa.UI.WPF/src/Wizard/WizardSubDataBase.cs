/*
 * Base view model for a page object that belongs to a wizard of type T and exposes that wizard as
 * ParentData. The parent is required at construction and never replaced. AvailableProperties lists
 * ParentDataProperty, so subclasses that override it can yield it along with their own properties.
 * The page registers no commands.
 */
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.UI.WPF.MVVM;

namespace LorsaRa.UI.WPF.Wizard
{
    public abstract class WizardSubDataBase<T> : ViewModelBase<object>, IHaveAvailableProperties where T : WizardDataBase
    {
        #region Public Static Properties

        /// <summary>
        /// Because this field is static in a generic class, one IProperty exists for each closed
        /// type T.
        /// </summary>
        public static readonly IProperty ParentDataProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<WizardSubDataBase<T>>(nameof(ParentData));

        #endregion

        #region Private Fields

        private T _parentData;

        #endregion

        #region Constructors

        public WizardSubDataBase(T parentData)
        {
            ValidationHelper.ValidateNonNullArgument(parentData, nameof(parentData));
            _parentData = parentData;
        }

        #endregion

        #region Public Properties

        public virtual IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return ParentDataProperty;
            }
        }

        public T ParentData => _parentData;

        #endregion

        #region Protected Methods

        protected override void InitCommands()
        {
        }

        #endregion
    }
}
