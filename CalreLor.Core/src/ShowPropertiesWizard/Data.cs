/*
 * Holds the object and read-only flag shown by a one-page properties wizard, and registers its
 * three commands. All three commands run the same close handler, which navigates back and then
 * clears the item and model.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.UI.WPF.Wizard;
using System;

namespace CalreLor.Core.ShowPropertiesWizard
{
    public class Data :
        SimpleOnePageWizardDataBase
    {
        #region Class Initialization ******************************************

        public Data(
                Object item, 
                Boolean readOnly
            ) :
            base(item)
        {
            // The base constructor has already received item by this point, so a null item is
            // rejected only after base(item) has run.
            ValidationHelper.ValidateNonNullArgument(item, nameof(item));
            _item = item;
            _readOnly = readOnly;
        }

        #endregion
        #region Properties ****************************************************

        private Object _item;
        public Object Item
        {
            get { return _item; }
        }

        private Boolean _readOnly;
        public Boolean ReadOnly
        {
            get { return _readOnly; }
        }

        #endregion
        #region WizardDataBase Members ****************************************

        /// <summary>
        /// Drops the item and model after the base clear, so Item reads null once the wizard has
        /// closed.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _item = null;
            Model = null;
        }

        #endregion
        #region WizardPageDataBase Members ************************************

        /// <summary>
        /// Only SaveAndClose gets a resource-based label; Cancel and Finish pass null. All three
        /// are bound to OnClose, so in this class they behave the same.
        /// </summary>
        protected override void InitCommands()
        {
            Commands.Add(
              OnClose,
              null,
              "SaveAndClose",
              ResourceValue<String>.GetValue("SaveAndClose"));

            Commands.Add(
              OnClose,
              null,
              "Cancel",
              null);

            Commands.Add(
               OnClose,
               null,
               "Finish",
               null);
        }

        /// <summary>
        /// Navigation runs before Clear, so the page still has its item and model while it
        /// navigates back.
        /// </summary>
        private void OnClose()
        {
            NavigateBack();
            Clear();
        }

        #endregion
    }
}
