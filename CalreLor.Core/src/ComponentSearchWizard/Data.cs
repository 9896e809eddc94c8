/*
 * Wizard view model that lets the user pick a product from catalogs filtered by a caller-supplied
 * condition. When the wizard finishes, it can add a clone of the first selected product to a
 * project under a cabinet. The constructor hooks the container's SelectionConfirmed event, so
 * confirming a selection runs the same "Finish" command as the button, and that command is enabled
 * only while the container has selected items. Finish optionally adds the product and navigates
 * back with true, and Cancel navigates back with false. After Clear, OnCanAdd returns false and
 * GetCloneOfSelectedProduct returns null.
 */
using System;
using System.Linq;
using System.Windows;
using LorsaRa.Common;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Text;
using LorsaRa.Products;
using CalreLor.Core.ProductCatalogs;
using CalreLor.Core.Project;

namespace CalreLor.Core.ComponentSearchWizard
{
    public class Data : WindowViewModelBase<object>
    {
        /// <summary>
        /// Takes the cabinet from the project's current enclosure item and delegates to the full
        /// constructor.
        /// </summary>
        public Data(string title, Project.Project project, ICondition<Product> condition, bool addProductOnFinish = true)
            : this(title, project, project.EnclosureItems.Current.Cabinet, condition, addProductOnFinish)
        { }

        public Data(string title, Project.Project project, Product cabinet, ICondition<Product> condition,
            bool addProductOnFinish = true)
        {
            ValidationHelper.ValidateNonNullArgument(project, "project");

            // The caller's condition becomes the container's AdditionalCondition, narrowing which
            // products the catalogs list.
            _catalogsContainer = new CatalogsContainer(true)
            {
                AdditionalCondition = condition
            };

            // Clear removes this handler again.
            _catalogsContainer.SelectionConfirmed += OnSelectionConfirmed;
            _cabinet = cabinet;
            _project = project;
            _addProductOnFinish = addProductOnFinish;

            WindowTitle = title;
            WindowIcon = "Add";
        }

        public CatalogsContainer CatalogsContainer { get { return _catalogsContainer; } }


        public override void Clear()
        {
            base.Clear();
            _project = null;

            // The handler is detached before the container is cleared and released, so the
            // container keeps no reference back to this view model.
            _catalogsContainer.SelectionConfirmed -= OnSelectionConfirmed;
            _catalogsContainer.Clear();
            _catalogsContainer = null;

            _cabinet = null;
        }

        public Product GetCloneOfSelectedProduct()
        {
            // Only the first selected item is used, even when several are selected.
            return _catalogsContainer?.SelectedItems.FirstOrDefault().CloneOrDefault();
        }

        protected override void InitCommands()
        {
            LorsaRa.Common.MVVM.Helper.AddCancelCommand(Commands, OnCancel);

            // The "Finish" key is also what OnSelectionConfirmed executes, so both names must stay
            // in step.
            Commands.Add(OnAdd, OnCanAdd, "Finish", ResourceValue<string>.GetValue("Add"));
        }

        private void OnSelectionConfirmed(object sender, EventArgs e)
        {
            ExecuteCommand("Finish");
        }

        private bool OnCanAdd()
        {
            if (_catalogsContainer == null)
                return false;

            return _catalogsContainer.SelectedItems != null && _catalogsContainer.SelectedItems.Any();
        }

        private void OnAdd()
        {
            // With addProductOnFinish false, Finish leaves the project unchanged and only closes
            // with a positive result.
            if (_addProductOnFinish)
            {
                Product productToAdd = GetCloneOfSelectedProduct();

                _project.AddProduct(productToAdd, _cabinet);
            }

            NavigateBack(true);
        }

        private void OnCancel()
        {
            NavigateBack(false);
        }

        private bool _addProductOnFinish;

        private Product _cabinet;

        private Project.Project _project;

        private CatalogsContainer _catalogsContainer;
    }
}
