/*
 * Wraps a product and its quantity as an entry of a switchgear's cabinet, and uses a project view
 * to tell which scene appearances of the matching products are placed and which are not. Matching
 * products are found by walking the cabinet's content and keeping those whose catalog number path
 * (outermost container first), component flag and group description equal this entry's. A node
 * counts as unused when its Parent is null. Ventilation and heating products, and products with a
 * mandatory accessory owner, are treated as single items, so their results are narrowed to nodes
 * tagged with this product.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using System.Collections.Generic;
using System.Linq;

namespace CalreLor.Core.Project
{
    public class ComponentItem : ItemQuantityWritable<Product, double>
    {
        private GroupDescription _groupDescription;
        private readonly SwitchgearItem _switchgearItem;
        private readonly ComponentItem _parentItem;
        private readonly ComponentItemCollection _containerContents;

        /// <summary>
        /// The switchgear must be stored before the child collection is built, because that
        /// collection reads SwitchgearItem from this item, subscribes to its property changes and
        /// regenerates from its Quantity right away.
        /// </summary>
        public ComponentItem(SwitchgearItem switchgearItem, ComponentItem parentItem, Product product, double quantity) : base(product, quantity)
        {
            ValidationHelper.ValidateNonNullArgument(switchgearItem, "enclosure");

            this._switchgearItem = switchgearItem;

            // Only products with content or set components get a child collection; for any other
            // product Items stays null, which callers handle with ?..
            if (product.HasContent || product.HasSetComponents())
            {
                this._containerContents = new ComponentItemCollection(this, product.Content);
            }

            this._parentItem = parentItem;
        }

        public SwitchgearItem SwitchgearItem => this._switchgearItem;
        public ComponentItemCollection? Items => this._containerContents;
        public ComponentItem? Parent => this._parentItem;
        /// <summary>
        /// Computed anew on each read by walking the product's container chain.
        /// </summary>
        public string[] CatalogNumberPath => ProductCatalogNumberPath(this.Item);
        /// <summary>
        /// Computed on first read and then kept; CreateGroupDescription never returns null, so
        /// later changes to the cabinet's content or to Item do not alter the cached value.
        /// </summary>
        public GroupDescription? Group
        {
            get
            {
                if (this._groupDescription == null)
                {
                    this._groupDescription = CreateGroupDescription(this.Item, this.SwitchgearItem.Cabinet);
                }
                return this._groupDescription;
            }
        }
        /// <summary>
        /// True when the product has a mandatory accessory owner or is a ventilation or heating
        /// product.
        /// </summary>
        public bool IsAlwaysSignle => this.Item.Value<Product>(Helper.MandatoryAccessoryOwnerProperty) != null | (this.Item.IsVentilation() || this.Item.IsHeating());

        /// <summary>
        /// Counts the matching products that have at least one parentless appearance in the view,
        /// one per product however many such nodes it has; for single items it returns 1 if this
        /// product has a parentless node tagged with itself, else 0. A caller may pass a
        /// precomputed components list to skip the cabinet search.
        /// </summary>
        public int GetUnusedQuantity(ProjectView projectView, List<Product>? components = null)
        {
            Product cabinet = this.SwitchgearItem.Cabinet;

            if (!this.IsAlwaysSignle)
            {
                components ??= GetAllProducts(cabinet, this.CatalogNumberPath, this.Item.Value<bool>(Helper.IsComponentProperty), this.Group);

                int unusedQuantity = 0;
                // Reused for each product and cleared before filling, since
                // AddSceneNodeAppearances adds to the list it is given.
                List<ISceneNode<Vector2>> componentAppearances = new List<ISceneNode<Vector2>>();

                foreach (Product comp in components)
                {
                    componentAppearances.Clear();
                    comp.AddSceneNodeAppearances(projectView, componentAppearances);

                    // E.g. three matching products, two of which have an unplaced node, give 2.
                    if (componentAppearances.Any(n => n.Parent.IsNull()))
                    {
                        unusedQuantity++;
                    }
                }

                return unusedQuantity;
            }
            else
            {
                List<ISceneNode<Vector2>> productAppearances = new List<ISceneNode<Vector2>>();
                this.Item.AddSceneNodeAppearances(projectView, productAppearances);

                // Only a root node tagged with this exact product counts, so the result is never
                // more than 1.
                if (productAppearances.Any(n => n.Parent.IsNull() && n.Tag == this.Item))
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Gathers the unplaced nodes of all matching products, keeps only the nodes tagged with
        /// this product for single items, and with firstOnly trims the list to its first node; the
        /// list is empty when nothing is unplaced.
        /// </summary>
        public List<ISceneNode<Vector2>> GetUnusedAppearanceNodes(ProjectView projectView, bool firstOnly = true, List<Product>? components = null)
        {
            components ??= GetAllProducts(this.SwitchgearItem.Cabinet, this.CatalogNumberPath, this.Item.IsComponent(), this.Group);

            // firstOnly is passed as false so the tag filter below sees the nodes of every product
            // before the list is trimmed.
            List<ISceneNode<Vector2>> appearanceNodes = GetUnusedAppearanceNodes(components, projectView, false);

            if (this.IsAlwaysSignle)
            {
                appearanceNodes.Remove(n => n.Tag != this.Item);
            }

            if (firstOnly && appearanceNodes.Count > 1)
            {
                appearanceNodes.RemoveRange(1, appearanceNodes.Count - 1);
            }

            return appearanceNodes;
        }

        /// <summary>
        /// For quantity 1 returns the list as it is, possibly empty; otherwise returns null when
        /// nothing is unplaced, or keeps only nodes whose Tag is the same object as the first
        /// node's. With the default firstOnly the list already holds at most one node.
        /// </summary>
        public List<ISceneNode<Vector2>>? GetUnusedAppearanceNodesOfFirst(ProjectView projectView, bool firstOnly = true, List<Product>? components = null)
        {
            List<ISceneNode<Vector2>> appearanceNodes = this.GetUnusedAppearanceNodes(projectView, firstOnly, components);

            if (this.Quantity == 1)
            {
                return appearanceNodes;
            }
            else if (appearanceNodes.IsNull() || appearanceNodes.Count == 0)
            {
                return null;
            }

            object itemTag = appearanceNodes[0].Tag;

            // Walks backwards so RemoveAt does not shift indices still to be visited.
            for (int i = appearanceNodes.Count - 1; i >= 0; i--)
            {
                if (appearanceNodes[i].Tag != itemTag)
                {
                    appearanceNodes.RemoveAt(i);
                }
            }

            return appearanceNodes;
        }

        /// <summary>
        /// Returns the nodes of matching products that have a parent in the view, narrowed for
        /// single items to the nodes tagged with this product.
        /// </summary>
        public List<ISceneNode<Vector2>> GetUsedAppearanceNodes(ProjectView projectView, List<Product>? components = null)
        {
            components ??= GetAllProducts(this.SwitchgearItem.Cabinet, this.CatalogNumberPath, this.Item.IsComponent(), this.Group);

            List<ISceneNode<Vector2>> appearanceNodes = GetUsedAppearanceNodes(components, projectView);

            if (this.IsAlwaysSignle)
            {
                appearanceNodes.Remove(n => n.Tag != this.Item);
            }

            return appearanceNodes;
        }

        /// <summary>
        /// With firstOnly the loop stops after the first product that yields any unplaced node, but
        /// all of that product's unplaced nodes are kept, so the result can hold more than one
        /// node.
        /// </summary>
        public static List<ISceneNode<Vector2>> GetUnusedAppearanceNodes(List<Product> components, ProjectView projectView, bool firstOnly)
        {
            ValidationHelper.ValidateNonNullArgument(components, nameof(components));

            List<ISceneNode<Vector2>> appearanceNodes = new List<ISceneNode<Vector2>>();
            List<ISceneNode<Vector2>> componentAppearances = new List<ISceneNode<Vector2>>();

            foreach (Product comp in components)
            {
                componentAppearances.Clear();
                comp.AddSceneNodeAppearances(projectView, componentAppearances);

                for (int i = 0; i < componentAppearances.Count; i++)
                {
                    if (componentAppearances[i].Parent.IsNull())
                    {
                        appearanceNodes.Add(componentAppearances[i]);
                    }
                }

                if (firstOnly && appearanceNodes.Count > 0)
                {
                    break;
                }
            }

            return appearanceNodes;
        }

        /// <summary>
        /// All products' appearances go into one list first; parentless nodes are then removed from
        /// the end backwards so indices stay valid.
        /// </summary>
        public static List<ISceneNode<Vector2>> GetUsedAppearanceNodes(List<Product> components, ProjectView projectView)
        {
            ValidationHelper.ValidateNonNullArgument(components, nameof(components));

            List<ISceneNode<Vector2>> appearanceNodes = new List<ISceneNode<Vector2>>();

            foreach (Product comp in components)
            {
                comp.AddSceneNodeAppearances(projectView, appearanceNodes);
            }

            for (int i = appearanceNodes.Count - 1; i >= 0; i--)
            {
                if (appearanceNodes[i].Parent.IsNull())
                {
                    appearanceNodes.RemoveAt(i);
                }
            }

            return appearanceNodes;
        }

        public static List<ISceneNode<Vector2>> GetAllAppearanceNodes(Product product, ProjectView projectView)
        {
            ValidationHelper.ValidateNonNullArgument(product, nameof(product));

            List<ISceneNode<Vector2>> appearanceNodes = new List<ISceneNode<Vector2>>();
            product.AddSceneNodeAppearances(projectView, appearanceNodes);

            return appearanceNodes;
        }

        /// <summary>
        /// Searches the cabinet's AllContent(1) items plus the cabinet itself for products with the
        /// given component flag and exactly the given catalog number path. When group is null or
        /// its Value is not a ProductType, products that would have a group value are skipped
        /// (judged on their mandatory accessory owner when one is set); otherwise the product's own
        /// group description must equal group.
        /// </summary>
        public static List<Product> GetAllProducts(Product cabinet, string[] catalogNumberPath, bool isComponent, GroupDescription? group)
        {
            ValidationHelper.ValidateNonNullArgument(cabinet, "product");
            // An empty path is rejected here; CatalogNumberPathsAreEqual would never match one
            // anyway, because the component it checks is never null.
            ValidationHelper.ValidateNonNullOrEmptyArgument(catalogNumberPath, nameof(catalogNumberPath));

            List<Product> products = new List<Product>();
            ProductType? groupValue = group?.Value as ProductType;

            foreach (Product comp in cabinet.AllContent(1).Select(i => i.Item).Concat(cabinet))
            {
                if (comp.IsComponent() == isComponent && CatalogNumberPathsAreEqual(comp, catalogNumberPath))
                {
                    if (groupValue == null)
                    {
                        if (GetGroupDescriptionValue(comp.Value<Product>(Helper.MandatoryAccessoryOwnerProperty) ?? comp) != null)
                        {
                            continue;
                        }
                    }
                    else if (!group.Equals(CreateGroupDescription(comp, cabinet)))
                    {
                        continue;
                    }
                    products.Add(comp);
                }
            }

            return products;
        }

        /// <summary>
        /// Builds the path outermost container first, e.g. a product "K1" in container "B2" inside
        /// cabinet "C3", which has no container, gives ["C3", "B2", "K1"]. Depths up to three are
        /// written out directly; deeper chains are collected innermost first and then reversed.
        /// </summary>
        public static string[] ProductCatalogNumberPath(Product product)
        {
            ValidationHelper.ValidateNonNullArgument(product, nameof(product));

            if (product.Container == null)
            {
                return new string[] { product.GetCatalogNumberOrName() };
            }
            else if (product.Container.Container == null)
            {
                return new string[] { product.Container.GetCatalogNumberOrName(), product.GetCatalogNumberOrName() };
            }
            else if (product.Container.Container.Container == null)
            {
                return new string[] { product.Container.Container.GetCatalogNumberOrName(), product.Container.GetCatalogNumberOrName(), product.GetCatalogNumberOrName() };
            }

            List<string> catalogNumberPath = new List<string>();

            for (Product? prod = product; prod != null; prod = prod.Container)
            {
                catalogNumberPath.Add(prod.GetCatalogNumberOrName());
            }

            catalogNumberPath.Reverse();

            return catalogNumberPath.ToArray();
        }

        public static bool CatalogNumberPathsAreEqual(Product component, string[] catalogNumberPath)
        {
            ValidationHelper.ValidateNonNullArgument(component, nameof(component));
            ValidationHelper.ValidateNonNullArgument(catalogNumberPath, nameof(catalogNumberPath));

            Product? prod = component;

            // Compares from the last path element backwards while climbing the container chain.
            // With ["C3", "B2", "K1"], K1 in B2 in C3 matches, but not if C3 itself has a
            // container (the final check) and not if K1 sits directly in C3.
            for (int i = catalogNumberPath.Length - 1; i >= 0; i--)
            {
                if (prod == null)
                {
                    return false;
                }
                else if (prod.GetCatalogNumberOrName() != catalogNumberPath[i])
                {
                    return false;
                }
                prod = prod.Container;
            }
            return prod == null;
        }

        /// <summary>
        /// Starts with the product itself, so a product whose IsComponentProperty is false is
        /// returned as is; returns null when every product in the chain is a component or when
        /// product is null.
        /// </summary>
        public static Product? FindNonComponentParent(Product product)
        {
            for (Product? container = product; container != null; container = container.Container)
            {
                if (!container.Value<bool>(Helper.IsComponentProperty))
                {
                    return container;
                }
            }

            return null;
        }
        /// <summary>
        /// The group is formed from the accessory owner when one is set. The index counts the
        /// cabinet's direct content entries with the same product type that come before the
        /// component; if the component is not among them, the index ends as the number of such
        /// entries. E.g. content [fan A, heater, fan B], where the fans share a type and the heater
        /// has another, gives index 1 for fan B. Products with a null type are counted among
        /// entries whose type is null.
        /// </summary>
        private static GroupDescription? CreateGroupDescription(Product component, Product cabinet)
        {
            Product? accessoryOwner = component.Value<Product>(Helper.MandatoryAccessoryOwnerProperty);

            if (accessoryOwner != null)
            {
                component = accessoryOwner;
            }

            ProductType? productType = GetGroupDescriptionValue(component);
            IEnumerable<IItemQuantity<Product, double>> productsInCabinetWithType = cabinet.Content.Where(pi => pi.Item.Value<ProductType>(Helper.ProductTypeProperty) == productType);
            int index = 0;

            foreach (IItemQuantity<Product, double> prodInCabinetWithType in productsInCabinetWithType)
            {
                if (prodInCabinetWithType.Item == component)
                {
                    break;
                }
                index++;
            }

            return new GroupDescription(productType, index);
        }

        /// <summary>
        /// Only ventilation and heating products have a group value; every other product yields
        /// null, which GetAllProducts and the collection's sort treat as ungrouped.
        /// </summary>
        private static ProductType? GetGroupDescriptionValue(Product component)
        {
            ProductType? value = null;

            if (component.IsVentilation() || component.IsHeating())
            {
                value = component.Value<ProductType>(Helper.ProductTypeProperty);
            }

            return value;
        }
    }
}
