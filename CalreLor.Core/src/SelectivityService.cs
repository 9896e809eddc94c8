/*
 * Sorts MCB scene nodes into the three groups of a SelectivityResult: MCBs with no connected main
 * fuse, and, keyed by fuse, MCBs that are selective or non-selective with it. For each node it
 * takes the drag point and probes one grid step to the right per pole until the scheme reports a
 * connected main fuse. It then looks for that fuse's catalog number in the MCB's selectivity list.
 * Nodes whose tag is not a Product are skipped.
 */
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using CalreLor.Core.Project;
using LorsaRa.Common;
using LorsaRa.Data;

namespace CalreLor.Core
{
    public class SelectivityService : ISelectivityService
    {
        public SelectivityResult CheckMCBsSelectivity(IList<ISceneNode<Vector2>> mcbNodes, SchemeViewModel schemeViewModel)
        {
            SelectivityResult result = new SelectivityResult();

            // A null or empty node list, or a missing scheme, gives an empty result instead of
            // throwing.
            if (mcbNodes.IsNullOrEmpty() || schemeViewModel == null)
                return result;

            double schemeGridStep = ApplicationSettings.Instance.GetValue<double>(Helper.SchemeGridStepProperty);

            foreach (ISceneNode<Vector2> node in mcbNodes)
            {
                Product mcb = node.Tag as Product;
                if (mcb == null)
                    continue;

                Vector2 pos = ProjectViewViewModel.SelectDragPointFromSnapData(node);

                // Teilungseinheiten bestimmen
                int polesCount = SchemeDrafting.PhaseConnection.GetPolesCount(mcb, schemeViewModel.ProjectView);

                // Fuse prüfen 
                Product fuse = null;
                // Example: a 3-pole MCB at x = 10 with a grid step of 2 probes x = 10, 12 and 14,
                // and the first pole with a connected fuse decides.
                for (int pole = 0; pole < polesCount; pole++)
                {
                    Vector2 position = pos + new Vector2(schemeGridStep * pole, 0);
                    fuse = schemeViewModel.GetConnectedMainFuse(position);

                    if (fuse != null)
                        break;
                }

                if (fuse == null)
                {
                    result.MCBsWithoutFuses.Add(mcb);
                    continue;
                }

                string fuseCatalogNumber = fuse.Value<string>(Helper.CatalogNumberProperty);

                if (!IsInSelectivity(mcb, fuseCatalogNumber))
                {
                    // NonSelectiveMcb
                    if (!result.NonSelectiveMCBs.TryGetValue(fuse, out IList<Product> mcbs))
                        result.NonSelectiveMCBs[fuse] = mcbs = new List<Product>();

                    mcbs.Add(mcb);
                }
                else
                {
                    if (!result.SelectiveMCBs.TryGetValue(fuse, out IList<Product> mcbs))
                        result.SelectiveMCBs[fuse] = mcbs = new List<Product>();

                    mcbs.Add(mcb);
                }
            }

            return result;
        }

        /// <summary>
        /// An MCB with no selectivity list counts as non-selective, and so does a null MCB.
        /// Matching is an exact comparison of catalog number strings.
        /// </summary>
        private static bool IsInSelectivity(Product mcb, string fuseCatalogNumber)
        {
            string[] fuses = mcb?.Value<string[]>(Helper.SelectivityProperty);
            if (fuses == null)
                return false;

            return System.Array.IndexOf(fuses, fuseCatalogNumber) >= 0;
        }
    }
}
