using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using System;
using System.Linq;

namespace CalreLor.Core.SchemeDrafting
{
    /// <summary>
    /// Encapsulates the configuration for phase connection. Is used by schemes, but plan views are also allowed to parametrise the voltages.
    /// </summary>
    public class PhaseConnection : NotifyPropertyChangeSimple
    {
        #region Fields

        string _contact1;

        string _contact2;

        string _contact3;

        string _contact4;

        bool _contact1Enabled;

        bool _contact2Enabled;

        bool _contact3Enabled;

        bool _contact4Enabled;

        #endregion

        /// <summary>
        /// Initializes a new instance of the PhaseConnection class.
        /// </summary>
        /// <param name="polesCount">The number of poles.</param>
        public PhaseConnection(int polesCount, string[] availablePhases)
        {
            ValidationHelper.ValidateNonNullOrEmptyArgument(availablePhases, "availablePhases");
            AvailablePhases = availablePhases;

            switch (polesCount)
            {
                case 0:
                    // Zero poles is treated like four: all contacts are enabled. Phases are taken
                    // from index 1 onward, so availablePhases[0] is never assigned to any contact
                    // here.
                    _contact1Enabled = _contact2Enabled = _contact3Enabled = _contact4Enabled = true;
                    // ElementAtOrDefault yields null when the array is shorter than the index, so
                    // with fewer than five phases the trailing contacts stay null rather than
                    // throwing.
                    _contact1 = availablePhases.ElementAtOrDefault(1);
                    _contact2 = availablePhases.ElementAtOrDefault(2);
                    _contact3 = availablePhases.ElementAtOrDefault(3);
                    _contact4 = availablePhases.ElementAtOrDefault(4);
                    break;

                // Any polesCount outside 0..4 matches no case, leaving every contact disabled and
                // null.
                case 1:
                    _contact1Enabled = true;
                    _contact1 = availablePhases.ElementAtOrDefault(1);
                    break;

                case 2:
                    _contact1Enabled = _contact2Enabled = true;
                    _contact1 = availablePhases.ElementAtOrDefault(1);
                    _contact2 = availablePhases.ElementAtOrDefault(2);
                    break;

                case 3:
                    _contact1Enabled = _contact2Enabled = _contact3Enabled = true;
                    _contact1 = availablePhases.ElementAtOrDefault(1);
                    _contact2 = availablePhases.ElementAtOrDefault(2);
                    _contact3 = availablePhases.ElementAtOrDefault(3);
                    break;

                case 4:
                    _contact1Enabled = _contact2Enabled = _contact3Enabled = _contact4Enabled = true;
                    _contact1 = availablePhases.ElementAtOrDefault(1);
                    _contact2 = availablePhases.ElementAtOrDefault(2);
                    _contact3 = availablePhases.ElementAtOrDefault(3);
                    _contact4 = availablePhases.ElementAtOrDefault(4);
                    break;
            }
        }

        /// <summary>
        /// Gets a value indicating whether contact 1 is enabled.
        /// </summary>
        public bool Contact1Enabled
        {
            get
            {
                return _contact1Enabled;
            }
            set
            {
                // The change flag is computed before the assignment, so a notification is raised
                // only when the value really differs.
                this.SetValue(nameof(Contact1Enabled), _contact1Enabled != value, value, ref _contact1Enabled);
            }
        }
        /// <summary>
        /// Gets a value indicating whether contact 2 is enabled.
        /// </summary>
        public bool Contact2Enabled
        {
            get
            {
                return _contact2Enabled;
            }
            set
            {
                this.SetValue(nameof(Contact2Enabled), _contact2Enabled != value, value, ref _contact2Enabled);
            }
        }

        /// <summary>
        /// Gets a value indicating whether contact 3 is enabled.
        /// </summary>
        public bool Contact3Enabled
        {
            get
            {
                return _contact3Enabled;
            }
            set
            {
                this.SetValue(nameof(Contact3Enabled), _contact3Enabled != value, value, ref _contact3Enabled);
            }
        }
        /// <summary>
        /// Gets a value indicating whether contact 4 is enabled.
        /// </summary>
        public bool Contact4Enabled
        {
            get
            {
                return _contact4Enabled;
            }
            set
            {
                this.SetValue(nameof(Contact4Enabled), _contact4Enabled != value, value, ref _contact4Enabled);
            }
        }

        /// <summary>
        /// Gets or sets the contact 1.
        /// </summary>
        public string Contact1
        {
            get
            {
                return _contact1;
            }
            set
            {
                this.SetValue(nameof(Contact1), _contact1 != value, value, ref _contact1);
            }
        }

        /// <summary>
        /// Gets or sets the contact 2.
        /// </summary>
        public string Contact2
        {
            get
            {
                return _contact2;
            }
            set
            {
                this.SetValue(nameof(Contact2), _contact2 != value, value, ref _contact2);
            }
        }

        /// <summary>
        /// Gets or sets the contact 3.
        /// </summary>
        public string Contact3
        {
            get
            {
                return _contact3;
            }
            set
            {
                this.SetValue(nameof(Contact3), _contact3 != value, value, ref _contact3);
            }
        }

        /// <summary>
        /// Gets or sets the contact 4.
        /// </summary>
        public string Contact4
        {
            get
            {
                return _contact4;
            }
            set
            {
                this.SetValue(nameof(Contact4), _contact4 != value, value, ref _contact4);
            }
        }

        /// <summary>
        /// Gets the name of the contact1 in user interface, so binding can be used.
        /// </summary>
        public string Contact1Name
        {
            get
            {
                return ResourceValue<string>.GetValue("Contact") + " 1";
            }
        }

        /// <summary>
        /// Gets the name of the contact2 in user interface, so binding can be used.
        /// </summary>
        public string Contact2Name
        {
            get
            {
                return ResourceValue<string>.GetValue("Contact") + " 2";
            }
        }

        /// <summary>
        /// Gets the name of the contact3 in user interface, so binding can be used.
        /// </summary>
        public string Contact3Name
        {
            get
            {
                return ResourceValue<string>.GetValue("Contact") + " 3";
            }
        }

        /// <summary>
        /// Gets the name of the contact4 in user interface, so binding can be used.
        /// </summary>
        public string Contact4Name
        {
            get
            {
                return ResourceValue<string>.GetValue("Contact") + " 4";
            }
        }

        /// <summary>
        /// Gets the available phases.
        /// </summary>
        public string[] AvailablePhases { get; }

        /// <summary>
        /// Gets the contact at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public string GetContact(int index)
        {
            switch (index)
            {
                case 0:
                    return Contact1;
                case 1:
                    return Contact2;
                case 2:
                    return Contact3;
                case 3:
                    return Contact4;
            }

            // Valid indices are 0..3 and are zero-based, unlike the one-based names
            // Contact1..Contact4.
            throw new ArgumentException($"Invalid index value:{index}");
        }

        /// <summary>
        /// Gets the index of the first contact which is not null or empty. If 1st contact is not empty: 0, if first contact is empty but 2nd contact is not empty: 1, etc.
        /// </summary>
        /// <returns></returns>
        public int GetIndexOfFirstConnectedContact()
        {
            if (!string.IsNullOrEmpty(Contact1))
            {
                return 0;
            }
            if (!string.IsNullOrEmpty(Contact2))
            {
                return 1;
            }
            if (!string.IsNullOrEmpty(Contact3))
            {
                return 2;
            }
            if (!string.IsNullOrEmpty(Contact4))
            {
                return 3;
            }

            // -1 means no contact holds a phase, including the case where every contact is null or
            // empty.
            return -1;
        }

        /// <summary>
        /// Configures the connected contacts according to project view and product.
        /// </summary>
        /// <param name="projectView">The project view.</param>
        /// <param name="product">The product.</param>
        public void SetupConnectedContacts(Project.ProjectView projectView, Product product, string[] availableContacts, ref int index)
        {
            ValidationHelper.ValidateNonNullArgument(product, nameof(product));

            // Main fuses keep whatever contacts they already had, and the index is not advanced.
            if (Helper.IsMainFuse(product))
            {
                return;
            }

            if (projectView == Project.ProjectView.Scheme)
            {
                // In the single-line scheme one contact carries all phases and N together, so the
                // other three are switched off.
                Contact1Enabled = true;
                Contact4Enabled = Contact3Enabled = Contact2Enabled = false;
                Contact1 = "L1,L2,L3,N";
                return;
            }

            string description = product.Value<string>(Helper.PoleCountProperty);
            // This is a plain substring check, so any "N" anywhere in the pole description counts,
            // unlike ShouldConnectToN which only looks at the end.
            bool connectToN = description != null && description.Contains("N");
            // N is removed from the rotation so that it is never handed out by GetContactAndMove;
            // it is only assigned explicitly. The caller's array is not changed.
            availableContacts = availableContacts.Where(c => c != "N").ToArray();

            if (product.Value<ProductType>(Helper.ProductTypeProperty)?.Id == "31935") // SchutzschalterMBS4
            {
                // this product is an exception: although there are 4 poles, all together are parametrisable
                connectToN = true;
            }

            // The count always uses the three-pole view, whatever projectView is passed in,
            // because the Scheme view would always give 1.
            int polesCount = GetPolesCount(product, Project.ProjectView.ThreePoleScheme);
            if (polesCount == 4)
            {
                // A four-pole device gets a fixed L1, L2, L3, N and does not consume or advance
                // the shared index.
                Contact3Enabled = Contact4Enabled = true;
                Contact2Enabled = Contact1Enabled = true;
                Contact1 = "L1";
                Contact2 = "L2";
                Contact3 = "L3";
                Contact4 = "N";
            }
            else if (polesCount == 3)
            {
                Contact3Enabled = true;
                Contact2Enabled = Contact1Enabled = true;
                Contact4Enabled = false;
                // Each call takes the next phase and advances index, so consecutive devices
                // continue the rotation. For example, with L1, L2, L3 and index 2, a two-pole
                // device gets L3 and then L1, leaving index at 1.
                Contact1 = GetContactAndMove(availableContacts, ref index);
                Contact2 = GetContactAndMove(availableContacts, ref index);
                // N replaces the last pole, so a "2+N" device uses only two phases from the
                // rotation.
                if (connectToN)
                {
                    // it is a pity that the products do not have a property which describes if the N line really goes through or is just a parametrisation as it is with 4 terminal products or 3-pole devices eg. EVN-63/4
                    Contact3 = "N";
                }
                else
                {
                    Contact3 = GetContactAndMove(availableContacts, ref index);
                }
            }
            else if (polesCount == 2)
            {
                Contact2Enabled = Contact1Enabled = true;
                Contact4Enabled = Contact3Enabled = false;
                Contact1 = GetContactAndMove(availableContacts, ref index);
                if (connectToN)
                {
                    Contact2 = "N";
                }
                else
                {
                    Contact2 = GetContactAndMove(availableContacts, ref index);
                }
            }
            else if (polesCount == 1)
            {
                Contact1Enabled = true;
                Contact4Enabled = Contact3Enabled = Contact2Enabled = false;

                // A terminal drawn as a scheme is fixed to N and leaves the rotation untouched.
                if (SchemeDraftingViewModel.ShouldDrawSchemeForTerminal(product) == true)
                {
                    Contact1 = "N";
                    return;
                }

                // A polesCount of 0 or more than 4 matches no branch, so the enabled flags and
                // contacts stay as they were.
                Contact1 = GetContactAndMove(availableContacts, ref index);
            }
        }

        /// <summary>
        /// Gets the poles count from the product.
        /// </summary>
        public static int GetPolesCount(Product product, Project.ProjectView projectView)
        {
            ValidationHelper.ValidateNonNullArgument(product, nameof(product));
            Helper.ValidateSchemeProjectView(projectView);

            if (projectView == Project.ProjectView.Scheme)
            {
                // In the single-line scheme every device is drawn as one pole.
                return 1;
            }

            string polesCountDescription = product.Value<string>(Helper.PoleCountProperty);
            if (polesCountDescription == null && SchemeDraftingViewModel.ShouldDrawSchemeForTerminal(product) == true)
            {
                // terminals are actually just like disconnectors, so should have automatically L1,2,3 as contacts
                // in the icon actually there can be 4 lines: LB, L1, L2, L3 below each other, so this is the wrong count
                return 1;
            }

            // The count from the description is an upper bound, and the multiline symbol geometry
            // can only lower it.
            int polesCount = GetPolesCount(polesCountDescription);
            polesCount = LimitPolesCountAccToMultiLineSymbol(product, polesCount);
            return polesCount;
        }

        /// <summary>
        /// Applies the number of lines parsed from the appearance with tag "multiline", see also <see cref="EstimateNumberOfPolesFromGeometry(ISceneNode{LorsaRa.Math.LinearAlgebra.Vector2})"/>.
        /// </summary>
        /// <param name="product">The product.</param>
        /// <param name="polesCount">The poles count.</param>
        /// <returns>New lower number of Poles.</returns>
        public static int LimitPolesCountAccToMultiLineSymbol(Product product, int polesCount)
        {
            var appearanceNode = product.Appearances
                 .OfType<LorsaRa.Modelling.SceneNodeAppearance<LorsaRa.Math.LinearAlgebra.Vector2>>()
                 .FirstOrDefault(a => "multiline".Equals(a.Tag))?
                 .SceneNode;
            if (appearanceNode != null)
            {
                int n = EstimateNumberOfPolesFromGeometry(appearanceNode);
                // n of 0 means no geometry or no crossings were found, and then the description's
                // count stands unchanged.
                if (n > 0)
                {
                    polesCount = System.Math.Min(polesCount, n);
                }
            }

            return polesCount;
        }

        /// <summary>
        /// Estimates the number of poles, number of poles is usually calculated using this function, and then multiline icon geometry limits (usually it can be more elegantly solved in Versys).
        /// </summary>
        /// <param name="appearanceNode">The appearance node from an product with max 4 diagonal lines, which represents the number of poles.</param>
        /// <returns>Estimated number of poles.</returns>
        public static int EstimateNumberOfPolesFromGeometry(ISceneNode<LorsaRa.Math.LinearAlgebra.Vector2> appearanceNode)
        {
            var box = appearanceNode != null ? Helper.GetBoundingBoxOfGeometryNodes(appearanceNode, false, true) : null;
            if (box == null)
            {
                return 0;
            }

            // The ray is cast from the top edge of the box, parallel to X1, across the symbol.
            // Each line it crosses is counted as one pole.
            var center = box.MaxCorner;
            // Starting exactly on the box border would hit lines only at their end points, so the
            // start is moved slightly inside the box.
            center.X2 -= 0.001; // shoehorn: move a bit lower to eliminate border intersections
            // The capacity of 3 is only an initial size. The list grows, so more than three
            // crossings are still counted.
            var points = new System.Collections.Generic.List<PointIntersection<LorsaRa.Math.LinearAlgebra.Vector2>>(3);
            var lineGeometryNodes = appearanceNode.ThisAndAllChildren().OfType<LorsaRa.Modelling.Scene.Nodes.IGeometryNode<LorsaRa.Math.LinearAlgebra.Vector2>>();
            foreach (var geometryNode in lineGeometryNodes)
            {
                var i = geometryNode.Intersectable;
                if (i != null)
                {
                    i.IntersectionPoints(points, center, LorsaRa.Math.LinearAlgebra.Vector2.E1, LorsaRa.Math.LinearAlgebra.Geometry.LineTypes.Line, 0.001);
                }
            }

            // All crossings from all child nodes are collected in one list, so its count is the
            // pole estimate.
            return points.Count;
        }

        /// <summary>
        /// Gets a value indicating whether the should connect L4 at position of 1st contact (L1) .
        /// </summary>
        /// <param name="polesDescription">The poles description.</param>
        public static bool ShouldConnectToN(string polesDescription)
        {
            if (polesDescription == null)
            {
                return false;
            }

            // Trailing whitespace is ignored, and the check is case sensitive, so "1+n" does not
            // count here even though GetPolesCount accepts it.
            return polesDescription.TrimEnd().EndsWith("N");
        }

        /// <summary>
        /// Gets the poles count from the pole count property.
        /// </summary>
        /// <param name="polesDescription">The poles description.</param>
        /// <returns></returns>
        public static int GetPolesCount(string polesDescription)
        {
            if (string.IsNullOrEmpty(polesDescription))
            {
                // A missing description is treated as four poles, the largest count; the multiline
                // symbol may then reduce it.
                return 4;
            }
            if ("1" == polesDescription)
            {
                return 1;
            }
            if ("2" == polesDescription || "1+1" == polesDescription || "1+N" == polesDescription || "1+n" == polesDescription)
            {
                return 2;
            }
            if ("3" == polesDescription || "1+1+1" == polesDescription || "2+N" == polesDescription || "2+n" == polesDescription)
            {
                return 3;
            }
            if ("4" == polesDescription || "1+1+1+1" == polesDescription || "3+N" == polesDescription || "3+n" == polesDescription)
            {
                return 4;
            }
            // Unknown formats return 0, which callers then treat as four poles in the constructor
            // and leave unhandled in SetupConnectedContacts.
            return 0;
        }

        /// <summary>
        /// Takes a phase description from array and increments the <paramref name="index"/>
        /// </summary>
        /// <param name="contacts">The array of contacts.</param>
        /// <param name="index">The index.</param>
        /// <returns>If index is too big returns null else contacts[index].</returns>
        static string GetContactAndMove(string[] contacts, ref int index)
        {
            string value;
            // An index past the end gives null, so the contact stays unconnected.
            if (index >= contacts.Length)
            {
                value = null;
            }
            else
            {
                value = contacts[index++];
            }

            // The index wraps to 0 after the last phase, which keeps the rotation cyclic. For
            // example, with 3 phases, taking index 2 returns contacts[2] and resets index to 0.
            if (index >= contacts.Length)
            {
                index = 0;
            }

            return value;
        }
    }
}
