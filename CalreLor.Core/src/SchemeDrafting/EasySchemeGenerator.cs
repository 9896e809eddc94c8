/*
 * Turns products into drafted schemes when a Prism event asks for it. The generator skips products
 * that are not RCCBs, MCBs, main fuses or drawable terminals, and skips any product already placed
 * in either scheme view. For each remaining product it navigates a three-pole drafting view,
 * copies its choices into a single-pole view and generates the scheme. The comparer sorts bounding
 * boxes into rows, then by horizontal position.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using Prism.Events;
using CalreLor.Core.Project;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalreLor.Core.SchemeDrafting
{
    /// <summary>
    /// Payload for automatic generation: the project view model, products, scene nodes and target
    /// view, all set by the constructor.
    /// </summary>
    public class AutomaticSchemeGenerationData
    {
		public ProjectViewModel ProjectViewModel { get; set; }
		public Product[] Products { get; set; }
        public ISceneNode<Vector2>[] SceneNodes { get; set; }
		public ProjectView ProjectView { get; set; }

		public AutomaticSchemeGenerationData(ProjectViewModel projectViewModel, Product[] products, ISceneNode<Vector2>[] sceneNodes, ProjectView projectView)
		{
			Products = products;
			SceneNodes = sceneNodes;
			ProjectViewModel = projectViewModel;
			ProjectView = projectView;
		}
	}

    public class AutoSchemeGenerationEvent : PubSubEvent<AutomaticSchemeGenerationData>
	{

	}

	public class EasySchemeGenerationData
	{
		public ProjectViewModel ProjectViewModel { get; set; }
		public Product[] Products { get; set; }

		public EasySchemeGenerationData(ProjectViewModel projectViewModel, Product[] products)
		{
			Products = products;
			ProjectViewModel = projectViewModel;
		}
	}

	public class EasySchemeGenerationEvent : PubSubEvent<EasySchemeGenerationData>
	{

	}

	public class EasySchemeGenerator
	{
		/// <summary>
		/// By default, Prism's Subscribe holds the handler only weakly, so the generator must be
		/// kept alive elsewhere for events to keep arriving.
		/// </summary>
		public EasySchemeGenerator(IEventAggregator eventAggregator)
		{
			eventAggregator.GetEvent<EasySchemeGenerationEvent>().Subscribe(OnEasySchemeGenerationEvent);
		}

		private void OnEasySchemeGenerationEvent(EasySchemeGenerationData data)
		{
			foreach (Product product in data.Products)
			{
				// Only allow certain products to be processed
				if (!(product.IsRCCB() || product.IsMCB() || SchemeDraftingViewModel.ShouldDrawSchemeForTerminal(product) || product.IsMainFuse()))
				{
					// A product outside the allowed kinds is skipped and the rest of the batch
					// is still processed.
					continue;
				}

				// Check if the product scheme already exists
				if (NotUsedInScheme(product, ProjectView.ThreePoleScheme) && NotUsedInScheme(product, ProjectView.Scheme))
				{
					// A placed appearance in either view blocks generation for both views.
					GenerateSchemeForProduct(data.ProjectViewModel, product);
				}
			}
		}

		private void GenerateSchemeForProduct(ProjectViewModel projectViewModel, Product product)
		{
			SchemeDraftingViewModel threePoleSchemeViewModel = null;
			SchemeDraftingViewModel schemeViewModel = null;

			try
			{
				// Prepare to draw using threePoleSchemeViewModel
				threePoleSchemeViewModel = new SchemeDraftingViewModel(projectViewModel, product, ProjectView.ThreePoleScheme);
				schemeViewModel = new SchemeDraftingViewModel(projectViewModel, product, ProjectView.Scheme);
			}
			catch (Exception)
			{
				// Some product types like mainswitch might not have a scheme, so do nothing
			}

			// Nothing is drawn unless both view models were built; a throw from either constructor
			// leaves at least one of them null.
			if (threePoleSchemeViewModel != null && schemeViewModel != null)
			{
				// If NavigateTo returns false or null, the copying and generation below are
				// skipped.
				threePoleSchemeViewModel.SetPageBorderSelectionNodeFromMainFuse();

				// Use threePoleSchemeViewModel to properly draw all parts of the scheme
				if (NavigationService.Current.NavigateTo(threePoleSchemeViewModel).GetValueOrDefault())
				{
					// Use the three-phase scheme to determine the connections of the single-phase scheme
					if (threePoleSchemeViewModel.ComponentConnection != null)
					{
						schemeViewModel.ComponentConnection.Model = threePoleSchemeViewModel.ComponentConnection.Model;
					}

					if (threePoleSchemeViewModel.OutputLoadConnection != null)
					{
						schemeViewModel.OutputLoadConnection.Text = threePoleSchemeViewModel.OutputLoadConnection.Text;
					}

					// Set PageBorderSelectionNode based on the PageBorderSelectionNode from threePoleSchemeViewModel
					if (threePoleSchemeViewModel.PageBorderSelectionNode is not null)
					{
						// The node is matched by Tag among the single-pole scene's top-level
						// children; FirstOrDefault gives null when no child has that tag.
						schemeViewModel.PageBorderSelectionNode = projectViewModel.OnePoleSchemeViewModel.Editor.Scene.Children.FirstOrDefault(n => n.Tag == threePoleSchemeViewModel.PageBorderSelectionNode.Tag);
					}

					// Execute the command to generate the scheme
					schemeViewModel.ExecuteCommand("GenerateScheme");

                    // The selectivity check runs only for MCBs when the setting is on, and it runs
                    // on the project's own three-pole view model, not on the temporary one built
                    // here.
                    if (LorsaRa.Common.ApplicationSettings.Instance.GetValue<bool>(Helper.CheckSelectivityWhenGeneratingSchemeProperty) &&
						product.IsMCB())
                    {
						projectViewModel.ThreePoleSchemeViewModel.ExecuteCommand("CheckSelectivity");
					}
				}

				// Clear the viewmodels to avoid possible reference issues
				threePoleSchemeViewModel.Clear();
				// Clearing happens whenever both view models exist, even when navigation stopped
				// generation.
				schemeViewModel.Clear();
			}
		}
		/// <summary>
		/// All returns true when the view has no tagged appearances, so such a product counts as
		/// unused. Views other than the two scheme views check "cadsymbol" appearances.
		/// </summary>
		private static bool NotUsedInScheme(Product product, ProjectView projectView)
		{
			IEnumerable<SceneNodeAppearance<Vector2>> appearances = product.Appearances.OfType<SceneNodeAppearance<Vector2>>();

			if (projectView == ProjectView.ThreePoleScheme)
			{
				return appearances.Where(a => object.Equals("multiline", a.Tag)).All(a => a.SceneNode.Parent == null);
			}
			else if (projectView == ProjectView.Scheme)
			{
				return appearances.Where(a => object.Equals("singleline", a.Tag)).All(a => a.SceneNode.Parent == null);
			}
			else
			{
				return appearances.Where(a => object.Equals("cadsymbol", a.Tag)).All(a => a.SceneNode.Parent == null);
			}
		}
    }

    public class SchemeDraftingBoundingBoxComparer : IComparer<IBoundingBox<Vector2>>
    {
        private double _gridStep;
        private ComponentDeploymentDirection _verticalDirection;
        private ComponentHorizontalDeploymentDirection _horizontalDirection;

        public SchemeDraftingBoundingBoxComparer(double gridStep, ComponentDeploymentDirection verticalDirection, ComponentHorizontalDeploymentDirection horizontalDirection)
        {
            _gridStep = gridStep;
            _verticalDirection = verticalDirection;
            _horizontalDirection = horizontalDirection;
        }

        /// <summary>
        /// A null left box sorts first, and a null right box sorts last.
        /// </summary>
        public int Compare(IBoundingBox<Vector2> aBB, IBoundingBox<Vector2> bBB)
        {
            if (aBB is null)
            {
                return -1;
            }
            else if (bBB is null)
            {
                return 1;
            }

            var a = aBB.Position;
            var b = bBB.Position;

            int res = 0;

            // X1 decides the order whenever Equal reports the two X2 values as the same for
            // _gridStep, because res then stays zero.
            if (!a.X2.Equal(b.X2, _gridStep))
            {
                // Top-to-bottom puts the larger X2 first: a.X2 = 100 and b.X2 = 40 give CompareTo
                // 1, negated to -1, so a comes first. The other direction negates the swapped
                // comparison, which puts the smaller X2 first.
                if (_verticalDirection == ComponentDeploymentDirection.FromTopToBottom)
                {
                    res = -a.X2.CompareTo(b.X2);
                }
                else
                {
                    res = -b.X2.CompareTo(a.X2);
                }
            }

            if (res != 0)
            {
                return res;
            }

            // Left-to-right sorts by ascending X1, and any other direction reverses that: X1
            // values of 10 and 30 give -1 or 1.
            if (_horizontalDirection == ComponentHorizontalDeploymentDirection.FromLeftToRight)
            {
                return a.X1.CompareTo(b.X1);
            }
            else
            {
                return -a.X1.CompareTo(b.X1);
            }
        }
    }
}
