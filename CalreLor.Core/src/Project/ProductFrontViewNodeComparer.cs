/*
 * Orders products by their front-view scene nodes, using the comparer built from application
 * settings. For each product, the node used is the last appearance found in the project model that
 * has a parent. A null product, or one without such a node, sorts before a product that has one,
 * and two such products compare equal.
 */
using CalreLor.Core.SchemeDrafting;
using LorsaRa.Common;
using LorsaRa.Data;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using System.Collections.Generic;
using LorsaRa.Math.LinearAlgebra;

namespace CalreLor.Core.Project
{
	public class ProductFrontViewNodeComparer : IComparer<Product>
	{
		private SchemeDraftingComparer _comparer;
		private List<ISceneNode<Vector2>> _appearances;

		public ProductFrontViewNodeComparer()
		{
			_comparer = SchemeDraftingComparer.CreateFromApplicationSettings();
			_appearances = new List<ISceneNode<Vector2>>();
		}

		public int Compare(Product x, Product y)
		{
			ISceneNode<Vector2> x2 = GetNode(x);
			ISceneNode<Vector2> y2 = GetNode(y);

			if (x2 == null)
			{
				return y2 == null ? 0 : -1;
			}

			if (y2 == null)
			{
				return 1;
			}

			return _comparer.Compare(x2, y2);
		}

		private ISceneNode<Vector2> GetNode(Product product)
		{
			if (product == null)
			{
				return null;
			}

			// The list is reused between calls and emptied again afterwards.
			_appearances.Clear();
			Helper.AddSceneNodeAppearances(product, ProjectView.Model, _appearances);
			ISceneNode<Vector2> result = null;

			for (int i = _appearances.Count - 1; i >= 0; --i)
			{
				if (_appearances[i].Parent != null)
				{
					result = _appearances[i];
					break;
				}
			}

			_appearances.Clear();

			return result;
		}
	}
}
