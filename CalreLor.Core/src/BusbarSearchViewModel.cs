namespace CalreLor.Core
{
	using LorsaRa.Common;
	using LorsaRa.Common.Conditions;
	using LorsaRa.Common.MVVM;
	using LorsaRa.Products;
	using LorsaRa.UI.WPF.Wizard;
	using CalreLor.Core.Project;
	using CalreLor.Core.ProductCatalogs;
	using System;
	using System.Linq;

	/// <summary>
	/// Provides methods and properties related to the search option for busbar.
	/// </summary>
	/// <seealso cref="LorsaRa.UI.WPF.Wizard.SimpleOnePageWizardDataBase" />
	public class BusbarSearchViewModel : SimpleOnePageWizardDataBase
	{
		#region Fields

		private Project.Project _project;
		private CatalogsContainer _catalogsContainer;

		#endregion Fields

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="BusbarSearchViewModel" /> class.
		/// </summary>
		/// <param name="project">The project.</param>
		/// <exception cref="System.ArgumentNullException">project</exception>
		public BusbarSearchViewModel(Project.Project project) : base(null)
		{
			ValidationHelper.ValidateNonNullArgument(project, nameof(project));

			// The condition limits the catalogs to busbars, so only busbars can be selected and
			// added.
			this._catalogsContainer = new CatalogsContainer(true);
			this._catalogsContainer.AdditionalCondition = new PredicateCondition<Product>(p => Helper.IsBusbar(p));
			// Confirming a selection in the catalogs (for example by double click) finishes the
			// wizard at once.
			this._catalogsContainer.SelectionConfirmed += this.OnSelectionConfirmed;

			this._project = project;
		}

		#endregion Construction

		#region Properties

		#region CatalogsContainer

		/// <summary>
		/// Gets the catalogs container.
		/// </summary>
		public CatalogsContainer CatalogsContainer
		{
			get
			{
				return this._catalogsContainer;
			}
		}
		#endregion CatalogsContainer

		#endregion Properties

		#region Methods

		/// <summary>
		/// Determines whether wizard can finish (depending on property values.
		/// </summary>
		/// <returns><see langword="true"/> if wizard can finish; otherwise, <see langword="false"/>.</returns>
		public override bool CanFinish()
		{
			// After Clear the container is null, so finishing is refused instead of throwing.
			if (this._catalogsContainer == null)
			{
				return false;
			}

			return (this._catalogsContainer.SelectedItems != null) && this._catalogsContainer.SelectedItems.Any();
		}

		/// <summary>
		/// Finishes the wizard and adds copies of the selected products to the project.
		/// </summary>
		public override void Finish()
		{
			base.Finish();

			// Clones are added so the project never shares product instances with the catalogs.
			var products = (from i in this._catalogsContainer.SelectedItems select i.Clone()).ToArray();
			this._project.AddProducts(products);
		}

		/// <summary>
		/// Clears the data of the wizard.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			this._project = null;
			// The handler is detached before the container is cleared and dropped, so the
			// container keeps no reference to this view model.
			this._catalogsContainer.SelectionConfirmed -= this.OnSelectionConfirmed;
			this._catalogsContainer.Clear();
			this._catalogsContainer = null;
		}

		private void OnSelectionConfirmed(object sender, EventArgs e)
		{
			this.ExecuteCommand("Finish");
		}

		#endregion Methods
	}
}
