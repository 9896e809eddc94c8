/*
 * Places one switchgear product into the one-pole or three-pole scheme drawing and draws its
 * wiring. The constructor sets up the contact-to-phase choices. For MCBs and a fixed set of
 * terminals, these choices are read from the rightmost RCCB already in the scheme. For other
 * products they are the busbar phase labels. OnGenerateScheme runs the whole placement inside one
 * action-stack transaction: it picks or adds a page border with enough free columns, makes sure
 * L/N/PE busbar wires exist, drops the product's nodes in, and wires each selected contact either
 * to the busbars or to the chosen RCCB's poles. It then optionally adds a load symbol and a memo.
 * The helpers share the grid step from ApplicationSettings and the current PhaseConnection state,
 * and every wire they create goes through AddConnectionLine.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.MVVM;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Products;
using CalreLor.Core.AddLoadWizard;
using CalreLor.Core.Project;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalreLor.Core.SchemeDrafting
{
	/// <summary>
	/// Model is the product being drafted. It is set to null in Clear together with the project
	/// reference.
	/// </summary>
	public class SchemeDraftingViewModel : WindowViewModelBase<LorsaRa.Products.Product>
	{
		/// <summary>
		/// Replaced as a whole each time SetupPhaseConnections runs. A different RCCB choice
		/// therefore rebuilds the available choices as well as the selected contacts.
		/// </summary>
		private PhaseConnection _phaseConnection;
		private ProjectViewModel _projectViewModel;
		/// <summary>
		/// Computed once in the constructor from the drafted product and view. It bounds how many
		/// contacts are wired and how many phases the main-fuse drafting consumes.
		/// </summary>
		private int _poleCount;
		public SchemeDraftingViewModel (ProjectViewModel projectViewModel, LorsaRa.Products.Product product, ProjectView projectView) : base(product)
		{
			ValidationHelper.ValidateNonNullArgument(product, "product");
			ValidationHelper.ValidateNonNullArgument(projectViewModel, "projectViewModel");
			// Rejects project views other than the scheme ones before any view-dependent lookup
			// below runs.
			Helper.ValidateSchemeProjectView(projectView);
			_projectViewModel = projectViewModel;
			WindowTitle = ResourceValue<string>.GetValue("SchemeDraft");
			// Set before the branches because SetupPhaseConnections, which the MCB branch calls,
			// reads _poleCount.
			_poleCount = PhaseConnection.GetPolesCount(product, projectView);
			ProjectView = projectView;

			// MCBs and terminals matching the fixed catalog numbers connect to an RCCB. Their
			// phase list comes from that RCCB's poles rather than from the busbars.
			if (Helper.IsMCB(product) || ShouldDrawSchemeForTerminal(product))
			{
				var scheme = GetSchemeViewModel();
				// Phases are only read when an RCCB exists in the scheme. ComponentConnection is
				// still created with whatever GetRCCBs returned, which is null for both RCCB
				// values when none exists.
				GetRCCBs(scheme.Editor.Scene.Children, out var rccbNode, out var rccb, out var availableRCCBs);
				if (rccbNode != null && rccb != null && availableRCCBs != null)
				{
					SetupPhaseConnections(rccbNode, rccb);
				}
				ComponentConnection = new ComponentConnection(rccb, availableRCCBs);
				// The handler reruns SetupPhaseConnections when the user picks another RCCB. Clear
				// detaches it.
				ComponentConnection.PropertyChanged += OnComponentConnectionPropertyChanged;
			}
			else
			{
				// The leading empty entry is the "not connected" choice. The three-pole view
				// offers each conductor separately, and the one-pole view offers one combined
				// bundle label.
				if (ProjectView == ProjectView.ThreePoleScheme)
				{
					PhaseConnection = new PhaseConnection(_poleCount, new string[] { string.Empty, "L1", "L2", "L3", "N" });
				}
				else
				{
					PhaseConnection = new PhaseConnection(_poleCount, new string[] { string.Empty, "L1,L2,L3,N" });
				}
			}

			// All four contact selectors are disabled for a main fuse, so the phases set above are
			// the ones drawn.
			if (Helper.IsMainFuse(product))
			{
				PhaseConnection.Contact1Enabled = false;
				PhaseConnection.Contact2Enabled = false;
				PhaseConnection.Contact3Enabled = false;
				PhaseConnection.Contact4Enabled = false;
			}
			if (ShouldAddLoad(product))
			{
				// Prefills the load text with the product's memo in the current culture. It is
				// null when the product has no memo.
				OutputLoadConnection = new OutputLoadConnection() { Text = product.Value<IMultiCulture<string>>(LorsaRa.Products.Helper.MemoProperty)?.Current };
			}
		}
		public PhaseConnection PhaseConnection
		{
			get => _phaseConnection;
			// The inequality test is passed to SetValue as the changed flag, so assigning the same
			// instance is treated as no change.
			private set { SetValue(nameof(PhaseConnection), _phaseConnection != value, value, ref _phaseConnection); }
		}
		public ComponentConnection ComponentConnection { get; private set; }
		public OutputLoadConnection OutputLoadConnection { get; private set; }

		public int PoleCount => _poleCount;
		/// <summary>
		/// Its global bounding box chooses the preferred page border when no RCCB node is involved
		/// (see OnGenerateScheme).
		/// </summary>
		public ISceneNode<Vector2> PageBorderSelectionNode { get; set; }
		public ProjectView ProjectView { get; }
		/// <summary>
		/// Each of these products' scene appearances is dragged in together with Model's and placed
		/// by the same loop.
		/// </summary>
		public Product[] AdditionalProducts { get; set; }

		/// <summary>
		/// The handler is detached before ComponentConnection.Clear, so nothing raised during
		/// clearing reaches this view model after its references are nulled.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			_projectViewModel = null;
			Model = null;
			if (ComponentConnection != null)
			{
				ComponentConnection.PropertyChanged -= OnComponentConnectionPropertyChanged;
				ComponentConnection.Clear();
				ComponentConnection = null;
			}
		}
		/// <summary>
		/// Selects the scheme node of the current switchgear's first main fuse, as the generators do for a batch with one.
		/// </summary>
		public void SetPageBorderSelectionNodeFromMainFuse()
		{
			// Does nothing when there is no current enclosure item or no main fuse in its flat
			// component list. Only the first main fuse in list order is used.
			var mainFuse = _projectViewModel.Model.EnclosureItems.Current?.FlatComponentList.FirstOrDefault(p => Helper.IsMainFuse(p));
			if (mainFuse == null)
				return;
			var mainFuseNodes = new List<ISceneNode<Vector2>>();
			Helper.AddSceneNodeAppearances(mainFuse, ProjectView, mainFuseNodes);
			// Becomes null when the fuse has no appearance in this view.
			PageBorderSelectionNode = mainFuseNodes.FirstOrDefault();
		}

		/// <summary>
		/// Gives the same labels the constructor offers, without the empty "not connected" entry.
		/// Views other than the two scheme views get an empty array.
		/// </summary>
		public static string[] CreateDefaultPhases(ProjectView projectView)
		{
			if (projectView == ProjectView.ThreePoleScheme)
			{
				return new string[] { "L1", "L2", "L3", "N" };
			}
			else if (projectView == ProjectView.Scheme)
			{
				return new string[] { "L1,L2,L3,N" };
			}
			return Array.Empty<string>();
		}
		public static bool ShouldDrawSchemeForTerminal(Product product)
		{
			// A null catalog number matches none of the four exact strings, so the result is
			// false.
			var catalogNumber = product.Value<string>(Helper.CatalogNumberProperty);
			return (catalogNumber == "BS900004--" || catalogNumber == "BS900010--" || catalogNumber == "BS900020--" || catalogNumber == "BS900024—");
		}
		/// <summary>
		/// Sorts the page borders and chooses the candidates. With a preferred box, the candidates
		/// are every border the box intersects plus the last border in sorted order, which the loop
		/// never removes. Without a box, only the last border is a candidate. Each candidate's
		/// content is collected, and the border is returned once no counted node reaches into the
		/// rightmost requiredFreeColumns grid columns. Returns null for a scene without borders,
		/// for a candidate without a bounding box, or when none fits.
		/// </summary>
		public static PageBorderNode FindPageBorderNode (SchemeViewModel schemeViewModel, int requiredFreeColumns, 
			Predicate<ISceneNode<Vector2>> nodePredicate, IBoundingBox<Vector2> boundingInPrefferedPageBorder,
			out double freeSpaceOffset, List<ISceneNode<Vector2>> pageBorderContent)
		{
			ValidationHelper.ValidateNonNullArgument(schemeViewModel, "schemeViewModel");

			// Stays double.MinValue when null is returned before any border is measured.
			freeSpaceOffset = double.MinValue;
			var pageBorders = schemeViewModel.Editor.SceneManager.Scene.Children.OfType<PageBorderNode>().ToList();
			if (pageBorders.Count == 0)
			{
				return null;
			}
			SchemeViewModel.SortPageBorders(pageBorders);

			if (boundingInPrefferedPageBorder != null)
			{
				// Starts at the second-to-last border, so the last one always remains as a
				// fallback candidate.
				for (int i = pageBorders.Count - 2; i >= 0; i--)
				{
					var pageBorderBB = pageBorders[i].GlobalBoundingBox;
					if (pageBorderBB == null || !pageBorderBB.Intersects(boundingInPrefferedPageBorder, 0.000001))
					{
						pageBorders.RemoveAt(i);
					}
				}
			}
			else
			{
				// Keeps only the last border in sorted order.
				pageBorders.RemoveRange(0, pageBorders.Count - 1);
			}

			foreach (var pageBorder in pageBorders)
			{
				var pageBorderBB = pageBorder.GlobalBoundingBox;
				if (pageBorderBB == null)
				{
					return null;
				}
				// pageBorderContent is cleared first, so it holds only nodes of the border being
				// tried.
				pageBorderContent.Clear();
				schemeViewModel.AddNodesInPageBorder(pageBorder, pageBorderContent);
				var gridStep = ApplicationSettings.Instance.GetValue<double>(Helper.SchemeGridStepProperty);
				// The free-space start is one grid step inside the border's left edge, rounded up
				// to the grid. Counted nodes further right push it along.
				freeSpaceOffset = GetFreeSpaceOffset(pageBorderBB, gridStep);
				// Worked example: grid step 5, border right edge 203, 10 required columns. The
				// edge floors to 200, and the limit is 200 − 50 + 0.0001 = 150.0001. A node ending
				// at 150 fits; one ending at 155 blocks the border. For a main fuse the column
				// count is int.MaxValue, so any counted node blocks.
				var requiredColumnsEnd = pageBorderBB.MaxCorner.X1.FloorToMultiple(gridStep, 12) - gridStep * requiredFreeColumns + 0.0001;
				var hasAnyFreeSpace = true;
				foreach (var node in pageBorderContent)
				{
					// Busbar phase wires never block a border and never move the free-space
					// offset.
					if (node.DP.Contains(Helper.PhaseWireTagProperty))
					{
						continue;
					}
					var nodeBB = node.GlobalBoundingBox;
					if (nodeBB == null)
					{
						continue;
					}
					// The predicate from OnGenerateScheme counts only nodes at or below the RCCB,
					// excluding the RCCB itself.
					if (nodePredicate != null && !nodePredicate(node))
					{
						continue;
					}
					var nodeMaxCornerX = nodeBB.MaxCorner.X1;
					// The offset keeps growing even after the border is known to be full. The out
					// value therefore comes from the last border measured.
					if (nodeMaxCornerX > freeSpaceOffset)
					{
						freeSpaceOffset = nodeMaxCornerX;
					}
					if (nodeMaxCornerX > requiredColumnsEnd)
					{
						hasAnyFreeSpace = false;
					}
				}
				if (hasAnyFreeSpace)
				{
					return pageBorder;
				}
			}
			return null;
		}
		/// <summary>
		/// Returns NaN when there are no usable busbars. Otherwise it returns the left X of the
		/// topmost phase-wire line together with that line's top Y, which CreateLPENWireConnection
		/// treats as the L1 row.
		/// </summary>
		public static Vector2 GetOffsetOfExistingLPENWires(List<ISceneNode<Vector2>> nodes)
		{
			if (LorsaRa.Common.Collections.Helper.IsNullOrEmpty(nodes))
			{
				return Vector2.NaN;
			}
			// Copies the list so that removing non-wire nodes leaves the caller's
			// pageBorderContent intact.
			nodes = nodes.ToList();
			nodes.Remove(node =>
			{
				// Keeps only phase-tagged nodes whose geometry is a Line with a bounding box. All
				// other nodes are removed.
				if (node.DP.Contains(Helper.PhaseWireTagProperty))
				{
					if ((node as IGeometryNode<Vector2>)?.Geometry is Line)
					{
						return node.GlobalBoundingBox == null;
					}
				}
				return true;
			});
			if (nodes.Count == 0)
			{
				return Vector2.NaN;
			}
			// The wire with the greatest top Y is the top row. Rows below it are reached by
			// subtracting grid steps per GetPhaseRow.
			var maxNode = nodes.MaxItem(node => node.GlobalBoundingBox.MaxCorner.X2).GlobalBoundingBox;
			return new Vector2(maxNode.MinCorner.X1, maxNode.MaxCorner.X2);
		}
		/// <summary>
		/// Snaps the border's left edge down to the grid and adds two steps, and snaps its top edge
		/// down and subtracts two steps. Example: grid 5, left 12, top 297 gives X = 10 + 10 = 20
		/// and Y = 295 − 10 = 285.
		/// </summary>
		public static Vector2 GetOffsetForNewLPENWires(PageBorderNode pageBorderNode)
		{
			var gridStep = ApplicationSettings.Instance.GetValue<double>(Helper.SchemeGridStepProperty);
			var v = pageBorderNode.GlobalBoundingBox.MinCorner;
			v.X2 = pageBorderNode.GlobalBoundingBox.MaxCorner.X2;
			v.X1 = Math.Floor(v.X1 / gridStep) * gridStep + gridStep * 2;
			v.X2 = Math.Floor(v.X2 / gridStep) * gridStep - gridStep * 2;
			return v;
		}
		/// <summary>
		/// Draws a vertical line from the contact contactIndex grid steps right of the first one up
		/// to lpenWiresOffset.X2, whatever the phase. An empty phase yields null.
		/// </summary>
		public static GeometryNode<Line> CreateWireConnection(Vector2 firstContactPosition,
			Vector2 lpenWiresOffset, string phase, int contactIndex, double gridStep)
		{
			if (string.IsNullOrEmpty(phase))
			{
				return null;
			}
			Vector2 v1 = firstContactPosition + new Vector2(gridStep * contactIndex, 0);
			var v2 = new Vector2(v1.X1, lpenWiresOffset.X2);
			return LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(v1, v2), Core.Helper.CreateCurveMaterial());
		}
		/// <summary>
		/// Routes a polyline from an MCB contact to the RCCB pole that carries the same phase,
		/// using the pole order read at the RCCB. Returns null for an empty phase, a phase the RCCB
		/// does not carry, or a route that cannot be generated.
		/// </summary>
		public static GeometryNode<Polyline> CreateSideWireConnection(Vector2 mcbFirstPolePosition, Vector2 rccbFirstPolePosition, 
			string phase, int contactIndex, double gridStep, SchemeViewModel schemeViewModel, bool preferVerticalDirection)
		{
			if (string.IsNullOrEmpty(phase))
			{
				return null;
			}
			var phases = GetConnectedPhases(schemeViewModel, rccbFirstPolePosition, gridStep, 4);
			var startOffset = 0;
			// The route's start point is lifted 4, 3 or 2 steps for L1, L2 or L3 and not at all
			// for other phases. This staggers the first horizontal run of each phase's wire.
			if (phase == "L1")
			{
				startOffset = 4;
			}
			else if (phase == "L2")
			{
				startOffset = 3;
			}
			else if (phase == "L3")
			{
				startOffset = 2;
			}
			var offset = phases.IndexOf(phase);
			if (offset < 0)
			{
				return null;
			}

			var v1 = mcbFirstPolePosition + new Vector2(gridStep * contactIndex, 0);
			var cv1 = v1 + new Vector2(0, gridStep * startOffset);

			var v2 = rccbFirstPolePosition + new Vector2(gridStep * offset, 0);
			var cv2 = v2;
			// Only the routing target v2 is snapped down to the grid. cv2 keeps the exact pole
			// position so the polyline can end on it.
			if (ShouldFloorToMultiple(v2.X2, gridStep))
			{
				v2.X2 = v2.X2.FloorToMultiple(gridStep, 12);
			}

			// Probes half a step below the target pole. Exactly one geometry node hit there means
			// a single wire leaves that pole, and the slower search below is used. Otherwise the
			// route is generated directly.
			var testedPoint = v2 - new Vector2(0, gridStep * 0.5);
			var nodes = new List<ISceneNode<Vector2>>();
			schemeViewModel.Editor.SceneManager.BoundingVolumeHierarchy.AddIntersectables(nodes, ref testedPoint, 0.001);
			nodes.Remove(n => !(n is IGeometryNode<Vector2>));
			nodes.Remove(n => (n as IGeometryNode<Vector2>).Intersectable == null || !(n as IGeometryNode<Vector2>).Intersectable.Intersects(testedPoint, 0.001));

			if (nodes.Count == 1)
			{
				var bestSolutions = new List<Tuple<int, List<Vector2>>>();
				var nv2 = v2 - new Vector2(0, gridStep * 1); // do not try to use last line!
				var pointIntersections = new List<PointIntersection<Vector2>>();
				var points = new List<Vector2>();
				// Tries every grid height from one step below the pole down to the MCB's
				// first-pole height as the level where the route turns.
				while (nv2.X2 > mcbFirstPolePosition.X2)
				{
					// nodes.Count is read on each pass, so wires appended here are themselves
					// followed. This grows the set into the whole wire net hanging from the pole,
					// excluding anything inside a product.
					for (int i = 0; i < nodes.Count; i++)
					{
						var connected = schemeViewModel.FindConnectedNodes(nodes[i] as IGeometryNode<Vector2>, nv2);
						if (connected != null)
						{
							foreach (var item in connected)
							{
								if (!item.Item1.WithParents().Any(n => n.Tag is Product))
								{
									nodes.AddNotContained(item.Item1);
								}
							}
						}
					}

					points.Clear();
					foreach (var node in nodes.OfType<IGeometryNode<Vector2>>())
					{
						Helper.AddPointsInGlobalSpace(node, points, null);
					}
					// A horizontal probe at the trial height, starting at the contact's X. Net
					// points lying on it in the negative X1 direction are counted as crossings.
					var lineAtMCBHeight = new Vector2(cv1.X1, nv2.X2);
					var crossingPhaseWiresCount = 0;
					for (int i = 0; i < points.Count; i++)
					{
						if (points[i].LineContains(lineAtMCBHeight, Vector2.E1Negated, LineTypes.Segment, 0.001))
						{
							crossingPhaseWiresCount++;
						}
					}

					pointIntersections.Clear();
					foreach (var node in nodes)
					{
						var geometryNode = (node as IGeometryNode<Vector2>);
						if (geometryNode?.Intersectable != null)
						{
							var intersectionCountWithoutTargetLineVertical = pointIntersections.Count;
							// A vertical probe up from the lifted start. If a node's first hit is
							// below the pole height, that single hit becomes the target and the
							// scan stops. Otherwise the hit is discarded and the node's crossings
							// of the horizontal probe are collected instead.
							geometryNode.Intersectable.IntersectionPoints(pointIntersections, cv1, Vector2.E2, LineTypes.Segment, 0.001);
							if (pointIntersections.Count > intersectionCountWithoutTargetLineVertical)
							{
								var targetLineHorizontal = pointIntersections[intersectionCountWithoutTargetLineVertical];
								if (targetLineHorizontal.Point.X2 < v2.X2)
								{
									pointIntersections.Clear();
									pointIntersections.Add(targetLineHorizontal);
									break;
								}
								else
								{
									pointIntersections.RemoveToEnd(intersectionCountWithoutTargetLineVertical);
								}
							}
							geometryNode.Intersectable.IntersectionPoints(pointIntersections, lineAtMCBHeight, Vector2.E1Negated, LineTypes.Segment, 0.001);
						}
					}
					var points1 = new List<Vector2>();
					var generated = false;
					if (pointIntersections.Count > 0)
					{
						// Aims at the rightmost intersection found. With no intersections it aims
						// at the trial point itself.
						generated = SmartLineNodeFactory.GeneratePolylinePoints(schemeViewModel.Editor.SceneManager, cv1, pointIntersections.MaxItem(i => i.Point.X1).Point, false, points1);
					}
					else
					{
						generated = SmartLineNodeFactory.GeneratePolylinePoints(schemeViewModel.Editor.SceneManager, cv1, nv2, false, points1);
					}
					if (generated)
					{
						bestSolutions.Add(Tuple.Create(crossingPhaseWiresCount, points1));
					}
					nv2.X2 -= gridStep;
				}

				if (bestSolutions.Count > 0)
				{
					// Ranking: fewest polyline points first, then more crossings, because the
					// comparison is negated, then the lower highest vertex, ignoring the final
					// point. Example: two 4-point routes with 2 and 1 crossings rank the
					// 2-crossing route first.
					bestSolutions.Sort((a, b) => {
						var points1 = a.Item2;
						var points2 = b.Item2;
						if (points1.Count != points2.Count)
						{
							return points1.Count.CompareTo(points2.Count);
						}
						if (a.Item1 != b.Item1)
						{
							return -a.Item1.CompareTo(b.Item1);
						}
						return points1.Take(points1.Count - 1).Max(v => v.X2).CompareTo(points2.Take(points2.Count - 1).Max(v => v.X2));
					});

					var bestPoints = bestSolutions.First().Item2;
					// The polyline must begin at the real contact v1, not at the lifted start cv1.
					if (bestPoints.Count == 0 || !bestPoints[0].VectorEqual(v1, 0.0001))
					{
						bestPoints.Insert(0, v1);
					}
					return LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Polyline(new NotifyChangeList<Vector2>(bestPoints, false)), Core.Helper.CreateCurveMaterial());
				}
			}
			else
			{
				var points = new List<Vector2>();
				if (SmartLineNodeFactory.GeneratePolylinePoints(schemeViewModel.Editor.SceneManager, cv1, v2, preferVerticalDirection, points))
				{
					if (points.Count == 0 || !points[0].VectorEqual(v1, 0.0001))
					{
						points.Insert(0, v1);
					}
					// Extends the route to the exact pole when it ended elsewhere. If the last two
					// points already share the pole's X, forming a vertical end run, and there are
					// more than three points, the last point is moved onto the pole instead of
					// adding a collinear point.
					if (points.Last().DistanceSquared(cv2) > 0.000001)
					{
						if (points.Count > 3)
						{
							if (DoubleHelper.Equal(points[points.Count - 1].X1, cv2.X1, 0.000001) && DoubleHelper.Equal(points[points.Count - 2].X1, cv2.X1, 0.000001))
							{
								points[points.Count - 1] = cv2;
							}
							else
							{
								points.Add(cv2);
							}
						}
						else
						{
							points.Add(cv2);
						}
					}
					return LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Polyline(new NotifyChangeList<Vector2>(points, false)), Core.Helper.CreateCurveMaterial());
				}
			}
			return null;
		}
		/// <summary>
		/// True when value is off the grid by more than 1e-6. A remainder within 1e-6 of gridStep
		/// also counts as on the grid, to allow for floating-point remainders. Examples with step
		/// 5: 10 gives false, 12 or −12 give remainder 2 and true.
		/// </summary>
		public static bool ShouldFloorToMultiple(double value, double gridStep)
		{
			var rem = Math.Abs(value % gridStep);
			return !DoubleHelper.Equal(rem, 0, 0.000001) && !DoubleHelper.Equal(rem, gridStep, 0.000001);
		}
		/// <summary>
		/// Maps 1–4 poles to the load-wizard enum, with 2 and 4 meaning the single- and three-phase
		/// variants with neutral. Any other count throws.
		/// </summary>
		public static PoleCount GetPoleCount(int poleCount)
		{
			switch (poleCount)
			{
				case 1:
					return AddLoadWizard.PoleCount.One;
				case 2:
					return AddLoadWizard.PoleCount.OneN;
				case 3:
					return AddLoadWizard.PoleCount.Three;
				case 4:
					return AddLoadWizard.PoleCount.ThreeN;
				default:
					throw new ArgumentException($"Invalid pole count value:{poleCount}");
			}
		}
		/// <summary>
		/// Number of grid steps below the top busbar row for each label. The combined one-pole
		/// bundle shares L1's row 0. Any other label throws, so callers must pass only these six.
		/// </summary>
		public static int GetPhaseRow(string phase)
		{
			switch (phase)
			{
				case "L1":
					return 0;
				case "L1,L2,L3,N":
					return 0;
				case "L2":
					return 1;
				case "L3":
					return 2;
				case "PE":
					return 4;
				case "N":
					return 3;
				default:
					throw new ArgumentException($"Phase value not recognized:{phase}.");
			}
		}
		/// <summary>
		/// Samples count points one grid step apart, left to right, from firstPosition. An entry
		/// may be null where nothing is connected.
		/// </summary>
		public static List<string> GetConnectedPhases(SchemeViewModel schemeViewModel, Vector2 firstPosition, double gridStep, int count)
		{
			var ret = new List<string>(count);
			for (int i = 0; i < count; i++)
			{
				var v = firstPosition + new Vector2(gridStep * i, 0);
				ret.Add(schemeViewModel.GetConnectedPhase(v));
			}
			return ret;
		}
		/// <summary>
		/// A null product gets no load output.
		/// </summary>
		public static bool ShouldAddLoad(Product product)
		{
			if (product == null)
			{
				return false;
			}
			return (Helper.IsMCB(product) || Helper.IsRCCBMCBSet(product) || Helper.IsTerminal(product));
		}
		/// <summary>
		/// Walks the products in order, and each RCCB ends a batch. If the open batch holds
		/// anything besides main fuses and terminals, or more than one main fuse, the RCCB starts
		/// the next batch; otherwise it joins and closes the current one. Example: [fuse, terminal,
		/// RCCB, MCB, MCB, RCCB, MCB] becomes [fuse, terminal, RCCB], [MCB, MCB] and [RCCB, MCB].
		/// </summary>
		public static List<List<Product>> SplitToBatches(List<LorsaRa.Products.Product> unusedModelProducts)
		{
			ValidationHelper.ValidateNonNullArgument(unusedModelProducts, nameof(unusedModelProducts));

			var ret = new List<List<LorsaRa.Products.Product>>();
			var batch = new List<LorsaRa.Products.Product>();
			foreach (var product in unusedModelProducts)
			{
				if (Helper.IsRCCB(product) && batch.Count > 0)
				{
					if (batch.Any(p => !Helper.IsMainFuse(p) && !Helper.IsTerminal(p)) || 
						batch.Count(p => Helper.IsMainFuse(p)) > 1)
					{
						ret.Add(batch);
						batch = new List<Product>();
						batch.Add(product);
					}
					else
					{
						batch.Add(product);
						ret.Add(batch);
						batch = new List<Product>();
					}
				}
				else
				{
					batch.Add(product);
				}
			}
			if (batch.Count > 0)
			{
				ret.Add(batch);
			}
			return ret;
		}
		/// <summary>
		/// An RCCB always needs 10 columns. A main fuse needs int.MaxValue, so it only fits a
		/// border with no counted content. Otherwise the width of each top-level appearance is
		/// rounded up to the grid, and the sum is divided by the step and rounded up. Example: step
		/// 5, widths 17 and 8 give 20 + 10 = 30, which is 6 columns.
		/// </summary>
		public static int GetRequiredColumns(Product product, ProjectView projectView)
		{
			ValidationHelper.ValidateNonNullArgument(product, nameof(product));

			int count;
			if (Helper.IsRCCB(product))
			{
				count = 10;
			}
			else if (Helper.IsMainFuse(product))
			{
				count = int.MaxValue;
			}
			else
			{
				var gridStep = ApplicationSettings.Instance.GetValue<double>(Helper.SchemeGridStepProperty);
				var totalWidth = 0.0;
				var sceneNodes = Helper.GetSceneNodeAppearances(product, projectView);
				foreach (var node in sceneNodes)
				{
					if (node.Parent == null)
					{
						totalWidth += (node.BoundingBox.HalfSize.X1 * 2.0).CeilingToMultiple(gridStep);
					}
				}
				count = (int)Math.Ceiling(totalWidth / gridStep);
			}
			return count;
		}
		/// <summary>
		/// Takes the main fuse out of the first batch containing it, together with a terminal
		/// directly after it. Both are then inserted, in that order, just before the RCCB in the
		/// first batch containing the RCCB. A fuse found in no batch is still inserted.
		/// </summary>
		public static void MoveMainFuseToRCCBBatch(List<List<Product>> batches, Product mainFuse, Product rccb)
		{
			ValidationHelper.ValidateNonNullArgument(batches, nameof(batches));
			ValidationHelper.ValidateNonNullArgument(mainFuse, nameof(mainFuse));
			ValidationHelper.ValidateNonNullArgument(rccb, nameof(rccb));

			Product terminal = null;
			foreach (var batch in batches)
			{
				var index = batch.IndexOf(mainFuse);
				if (index >= 0)
				{
					batch.RemoveAt(index);
					if (batch.Count > index && Helper.IsTerminal(batch[index]))
					{
						terminal = batch[index];
						batch.RemoveAt(index);
					}
					break;
				}
			}
			foreach (var batch in batches)
			{
				var index = batch.IndexOf(rccb);
				if (index >= 0)
				{
					batch.Insert(index, mainFuse);
					if (terminal != null)
					{
						batch.Insert(index + 1, terminal);
					}
					break;
				}
			}
		}
		protected override void InitCommands()
		{
			Commands.AddCancelCommand(OnCancel);
			// The generate command stays disabled until OnCanGenerateScheme returns true.
			Commands.Add(OnGenerateScheme, OnCanGenerateScheme, "GenerateScheme", ResourceValue<string>.GetValue("GenerateScheme"));
		}
		/// <summary>
		/// Requires a chosen RCCB whenever a component connection exists, at least one non-empty
		/// contact, and no phase selected twice. Example: contacts L1 and L1 disable the command,
		/// and so does a null PhaseConnection.
		/// </summary>
		private bool OnCanGenerateScheme()
		{
			if (ComponentConnection != null)
			{
				if (ComponentConnection.Model == null)
				{
					return false;
				}
			}
			var phases = new List<string>(4);
			if (!string.IsNullOrEmpty(PhaseConnection?.Contact1))
			{
				phases.Add(PhaseConnection.Contact1);
			}
			if (!string.IsNullOrEmpty(PhaseConnection?.Contact2))
			{
				phases.Add(PhaseConnection.Contact2);
			}
			if (!string.IsNullOrEmpty(PhaseConnection?.Contact3))
			{
				phases.Add(PhaseConnection.Contact3);
			}
			if (!string.IsNullOrEmpty(PhaseConnection?.Contact4))
			{
				phases.Add(PhaseConnection.Contact4);
			}
			if (phases.Count == 0)
			{
				return false;
			}
			if (phases.Distinct().Count() != phases.Count)
			{
				return false;
			}
			
			return true;
		}
		/// <summary>
		/// Everything is inside one transaction, so the whole drafting undoes as a single step.
		/// Navigation happens only after the transaction is disposed.
		/// </summary>
		private void OnGenerateScheme()
		{
			using (_projectViewModel.Model.ActionStack.BeginTransaction(ResourceValue<string>.GetValue("GenerateScheme")))
			{
				var gridStep = ApplicationSettings.Instance.GetValue<double>(Helper.SchemeGridStepProperty);
				var allSceneNodes = new List<ISceneNode<Vector2>>();
				_ = _projectViewModel.Model.EnclosureItems.Current;
				var requiredColumns = CalreLor.Core.SchemeDrafting.SchemeDraftingViewModel.GetRequiredColumns(Model, ProjectView);
				var schemeViewModel = GetSchemeViewModel();
				Predicate<ISceneNode<Vector2>> pageBorderContentPredicate = null;
				ISceneNode<Vector2> rccbNode = null;
				if (ComponentConnection?.Model != null)
				{
					// Uses the top-level scene node tagged with the chosen RCCB.
					rccbNode = schemeViewModel.Editor.Scene.Children.First(n => n.Tag == ComponentConnection.Model);
					// Counts only nodes other than the RCCB that have a bounding box and whose
					// position is not higher than the RCCB's. Free space is therefore judged at
					// and below the RCCB.
					pageBorderContentPredicate = (n) => {
						if (n == rccbNode)
						{
							return false;
						}
						var bb = n.GlobalBoundingBox;
						if (bb == null)
						{
							return false;
						}
						if (bb.Position.X2 > rccbNode.GlobalBoundingBox.Position.X2)
						{
							return false;
						}
						return true;
					};
				}
				// The RCCB's box takes precedence over the main-fuse selection node. When both are
				// null, only the last page border is tried.
				var boundingPageBorderSelection = (rccbNode?.GlobalBoundingBox ?? PageBorderSelectionNode?.GlobalBoundingBox);
				var pageBorderContent = new List<ISceneNode<Vector2>>();
				var pageBorderNode = FindPageBorderNode(schemeViewModel, requiredColumns, pageBorderContentPredicate, boundingPageBorderSelection, out var freeSpaceOffset, pageBorderContent);
				var sceneManager = schemeViewModel.Editor.SceneManager;
				var lastAddedScene = sceneManager.Scene;
				if (pageBorderNode != null)
				{
					// we dont want to place RCCB under another RCCB
					if (Helper.IsRCCB(Model))
					{
						if (pageBorderContent.Any(n => Helper.IsRCCB(n.Tag as Product)))
						{
							pageBorderNode = null;
						}
					}
					// we dont want to place main fuse under another main fuse
					else if (Helper.IsMainFuse(Model))
					{
						if (pageBorderContent.Any(n => Helper.IsMainFuse(n.Tag as Product)))
						{
							pageBorderNode = null;
						}
					}
				}
				if (pageBorderNode == null)
				{
					// A fresh border has no content, so busbars are created below and the free
					// space starts at its left edge.
					pageBorderNode = SchemeViewModel.AddPageBorderNode(_projectViewModel.Model, lastAddedScene, schemeViewModel.DefaultColor);
					pageBorderContent.Clear();
					freeSpaceOffset = GetFreeSpaceOffset(pageBorderNode.GlobalBoundingBox, gridStep);
				}
				var errors = new List<string>();
				// NaN means the chosen border has no busbars yet.
				var lpenWiresOffset = GetOffsetOfExistingLPENWires(pageBorderContent);
				if (lpenWiresOffset.IsNaN())
				{
					var wiresNode = schemeViewModel.CreateLNPEWires();
					lpenWiresOffset = GetOffsetForNewLPENWires(pageBorderNode);
					var m = MatrixD2.Translation(lpenWiresOffset);
					foreach (var node in wiresNode)
					{
						node.Transform(m);
						lastAddedScene.Children.Add(node);
						// The new wires are also added to pageBorderContent, so the phase-label
						// search near the end finds their text nodes.
						pageBorderContent.Add(node);
					}
				}
				var nodes = new List<ISceneNode<Vector2>>();
				Helper.AddSceneNodeAppearances(Model, ProjectView, nodes);
				if (AdditionalProducts != null)
				{
					foreach (var product in AdditionalProducts)
					{
						Helper.AddSceneNodeAppearances(product, ProjectView, nodes);
					}
				}
				// The product appearances are put into a drag and the simulated click ends it. The
				// loop then positions sceneManager.SelectedNodes.
				schemeViewModel.PrepareDragging(nodes);
				schemeViewModel.StartDraggingSelectedNodes(false);
				schemeViewModel.Editor.OnSceneViewerMouseLeftButtonClick();
				var hasMemo = false;
				// The main-fuse branch advances i itself to consume the fuses and terminals that
				// follow, so those are not placed again.
				for (int i = 0; i < sceneManager.SelectedNodes.Count; i++)
				{
					var node = sceneManager.SelectedNodes[i];
					var dragPoint = schemeViewModel.SelectDragPoint(node);
					if (Helper.IsMainFuse(node.Tag as Product))
					{
						// offset is the first pole's top, and multiPoleTargetOffset is the same
						// pole at the bottom of the fuse's geometry.
						var offset = GetOffsetForNodeConnectedToLPEN(node, gridStep, lpenWiresOffset, freeSpaceOffset);
						var multiPoleTargetOffset = offset;
						multiPoleTargetOffset.X2 -= Helper.GetBoundingBoxOfGeometryNodes(node, false, false).HalfSize.X2 * 2;

						node.Transform(MatrixD2.Translation(offset - dragPoint));
						
						var phases = ProjectView == ProjectView.ThreePoleScheme ? new string[] { "L1", "L2", "L3", "N", "PE" } : new string[] { "L1,L2,L3,N" };
						var outputConnectionPoints = new List<Tuple<Vector2, string>>();
						// Each pole gets a wire up to busbar phases[p], cut into the wire, and a
						// short line ten steps down whose end is floored to the grid. That end is
						// recorded as an output point for the phase.
						for (int p = 0; p < _poleCount; p++)
						{
							var contact1 = CreateLPENWireConnection(schemeViewModel, offset, lpenWiresOffset, phases[p], p, gridStep, pageBorderNode, true);
							AddConnectionLine(schemeViewModel, lastAddedScene, contact1, PhaseConnection.Contact1, errors);
							var conPoint = multiPoleTargetOffset + new Vector2(p * gridStep, -gridStep * 10);
							conPoint.X2 = conPoint.X2.FloorToMultiple(gridStep, 12);
							outputConnectionPoints.Add(Tuple.Create(conPoint, phases[p]));
							var line = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(multiPoleTargetOffset + new Vector2(p * gridStep, 0), outputConnectionPoints.Last().Item1), Core.Helper.CreateCurveMaterial());
							schemeViewModel.AddPointsAndChangeMaterial(new[] { line });
							schemeViewModel.TrySetMaterialFromConnectedSymbolLine(line);
							lastAddedScene.Children.Add(line);
						}
						if (i < sceneManager.SelectedNodes.Count - 1)
						{
							var transform = Vector2.Zero;
							var transformMax = Vector2.Zero;
							var maxTransform = Vector2.Zero;
							// Following fuses take the phases after the first fuse's poles. The
							// index wraps to 0 when the poles already use every label, as in the
							// one-pole view.
							var phaseIndex = _poleCount;
							if (phaseIndex >= phases.Length)
							{
								phaseIndex = 0;
							}
							for (int m = i + 1; m < sceneManager.SelectedNodes.Count; m++)
							{
								transform = Vector2.Zero;
								transformMax = Vector2.Zero;
								if (Helper.IsMainFuse(sceneManager.SelectedNodes[m].Tag as Product))
								{
									// Always the next selected node, since i is incremented after
									// each. m only decides whether it is handled as a fuse or a
									// terminal.
									var otherNode = sceneManager.SelectedNodes[i + 1];
									// Starts on top of the first fuse, then MoveToTheRight shifts
									// it one step at a time until its box is clear. transform
									// holds that shift.
									otherNode.Transformation = node.Transformation;
									var minCorner = otherNode.GlobalBoundingBox.MinCorner;
									var maxCorner = otherNode.GlobalBoundingBox.MaxCorner;
									MoveToTheRight(gridStep, allSceneNodes, otherNode, sceneManager, minCorner, maxCorner, ref transform);
									otherNode.Transform(MatrixD2.Translation(transform));
									transformMax += transform;
									if (transform.X1 > maxTransform.X1)
									{
										maxTransform = transform;
									}
									// In the three-pole view the fuse is wired to the next phase
									// and cut into its busbar. In the one-pole view it gets the
									// bundle wire without cutting.
									if (phases.Length > 3)
									{
										var contact2 = CreateLPENWireConnection(schemeViewModel, offset + transformMax, lpenWiresOffset, phases[phaseIndex], 0, gridStep, pageBorderNode, true);
										AddConnectionLine(schemeViewModel, lastAddedScene, contact2, PhaseConnection.Contact4, errors);
									}
									else
									{
										var contact2 = CreateLPENWireConnection(schemeViewModel, offset + transformMax, lpenWiresOffset, phases[0], 0, gridStep, pageBorderNode, false);
										AddConnectionLine(schemeViewModel, lastAddedScene, contact2, PhaseConnection.Contact4, errors);
									}
									var outPoint = offset + transformMax;
									outPoint.X2 -= Helper.GetBoundingBoxOfGeometryNodes(otherNode, false, false).HalfSize.X2 * 2;

									outputConnectionPoints.Add(Tuple.Create(outPoint + new Vector2(0, -gridStep * 10), phases[phaseIndex]));

									var line = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(outPoint, outputConnectionPoints.Last().Item1), Core.Helper.CreateCurveMaterial());
									schemeViewModel.AddPointsAndChangeMaterial(new[] { line });
									schemeViewModel.TrySetMaterialFromConnectedSymbolLine(line);
									lastAddedScene.Children.Add(line);
									i++;
									phaseIndex++;
								}
								else if (Helper.IsTerminal(sceneManager.SelectedNodes[m].Tag as Product))
								{
									var otherNode = sceneManager.SelectedNodes[i + 1];
									otherNode.Transformation = node.Transformation;
									var minCorner = otherNode.GlobalBoundingBox.MinCorner;
									var maxCorner = otherNode.GlobalBoundingBox.MaxCorner;
									MoveToTheRight(gridStep, allSceneNodes, otherNode, sceneManager, minCorner, maxCorner, ref transform);
									// A terminal is kept at least two grid steps right of the
									// first fuse. It connects to N in the three-pole view or to
									// the bundle otherwise.
									if (transform.X1 < gridStep * 2)
									{
										transform.X1 = gridStep * 2;
									}
									otherNode.Transform(MatrixD2.Translation(transform));
									string phase;
									if (phases.Length > 3)
									{
										var contact2 = CreateLPENWireConnection(schemeViewModel, offset + transform, lpenWiresOffset, phase = phases[3], 0, gridStep, pageBorderNode, true);
										AddConnectionLine(schemeViewModel, lastAddedScene, contact2, PhaseConnection.Contact4, errors);
									}
									else
									{
										var contact2 = CreateLPENWireConnection(schemeViewModel, offset + transform, lpenWiresOffset, phase = phases[0], 0, gridStep, pageBorderNode, false);
										AddConnectionLine(schemeViewModel, lastAddedScene, contact2, PhaseConnection.Contact4, errors);
									}
									var outPoint = offset + transform;
									outPoint.X2 -= Helper.GetBoundingBoxOfGeometryNodes(otherNode, false, false).HalfSize.X2 * 2;

									outputConnectionPoints.Add(Tuple.Create(outPoint + new Vector2(0, -gridStep * 10), phase));

									var line = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(outPoint, outputConnectionPoints.Last().Item1), Core.Helper.CreateCurveMaterial());
									schemeViewModel.AddPointsAndChangeMaterial(new[] { line });
									schemeViewModel.TrySetMaterialFromConnectedSymbolLine(line);
									lastAddedScene.Children.Add(line);
									i++;
								}
							}
							// Phases up to PE that no output point carries yet each get a bottom
							// point and a busbar wire. The current phaseIndex is passed as the
							// first phase to check.
							GenerateAndConnectBottomPoints(gridStep, schemeViewModel, pageBorderNode, lastAddedScene, errors, lpenWiresOffset, multiPoleTargetOffset + maxTransform, phases, outputConnectionPoints, transform, phaseIndex);
						}
						else
						{
							var mainFuseConnectedPoint = multiPoleTargetOffset;
							// For a lone fuse, each phase after its poles, up to the fifth, gets a
							// bottom point m steps right and a busbar wire. In the one-pole view
							// there is only one label, so nothing is added.
							for (int end = System.Math.Min(5, phases.Length), m = _poleCount; m < end; m++)
							{
								var conPoint = mainFuseConnectedPoint - new Vector2(0, gridStep * 10);
								conPoint.X2 = conPoint.X2.FloorToMultiple(gridStep, 12);
								outputConnectionPoints.Add(Tuple.Create(conPoint + new Vector2(m * gridStep, 0), phases[m]));
								var contact = CreateLPENWireConnection(schemeViewModel, conPoint, lpenWiresOffset, phases[m], m, gridStep, pageBorderNode, true);
								AddConnectionLine(schemeViewModel, lastAddedScene, contact, PhaseConnection.Contact4, errors);
							}
						}
						// Ordering the points left to right pairs them with the labels collected
						// in L1, L2, L3, N, PE order.
						outputConnectionPoints.Sort((a, b) => {
							var a1 = a.Item1;
							var b1 = b.Item1;
							return a1.X1.CompareTo(b1.X1);
						});

						if (ProjectView == ProjectView.ThreePoleScheme)
						{
							if (outputConnectionPoints.Count >= 5)
							{
								var textNodes = new List<TextNode<Vector2>>();
								textNodes.Add(pageBorderContent.OfType<TextNode<Vector2>>().FirstOrDefault(n => n.Value == "L1"));
								textNodes.Add(pageBorderContent.OfType<TextNode<Vector2>>().FirstOrDefault(n => n.Value == "L2"));
								textNodes.Add(pageBorderContent.OfType<TextNode<Vector2>>().FirstOrDefault(n => n.Value == "L3"));
								textNodes.Add(pageBorderContent.OfType<TextNode<Vector2>>().FirstOrDefault(n => n.Value == "N"));
								textNodes.Add(pageBorderContent.OfType<TextNode<Vector2>>().FirstOrDefault(n => n.Value == "PE"));
								textNodes.Remove(n => n == null);
								// Labels move only when one was found for each output point. Each
								// label is centred on its point and placed one grid step below it.
								if (textNodes.Count == outputConnectionPoints.Count)
								{
									for (int n = 0; n < textNodes.Count; n++)
									{
										var halfWidth = textNodes[n].SizeWithContentBox.Width / 2;
										textNodes[n].Transformation = MatrixD2.Translation(outputConnectionPoints[n].Item1 - new Vector2(halfWidth, gridStep));
									}
								}
							}
						}
						else if (outputConnectionPoints.Count >= 1)
						{
							var textNodes = new List<TextNode<Vector2>>();
							textNodes.Add(pageBorderContent.OfType<TextNode<Vector2>>().FirstOrDefault(n => n.Value == "L1,L2,L3,N"));
							textNodes.Remove(n => n == null);
							if (textNodes.Count == outputConnectionPoints.Count)
							{
								for (int n = 0; n < textNodes.Count; n++)
								{
									var halfWidth = textNodes[n].SizeWithContentBox.Width / 2;
									textNodes[n].Transformation = MatrixD2.Translation(outputConnectionPoints[n].Item1 - new Vector2(halfWidth, gridStep));
								}
							}
						}
					}
					// A product with no component connection takes its chosen phases from the
					// busbars, as an RCCB does.
					else if (rccbNode == null || Helper.IsRCCB(node.Tag as Product) || Helper.IsRCCBMCBSet(node.Tag as Product))
					{
						var offset = GetOffsetForNodeConnectedToLPEN(node, gridStep, lpenWiresOffset, freeSpaceOffset);
						node.Transform(MatrixD2.Translation(offset - dragPoint));
						var sceneNodeBB = node.GlobalBoundingBox;
						var allMoved = Vector2.Zero;
						if (sceneNodeBB != null)
						{
							if (MoveToTheRight(gridStep, allSceneNodes, node, sceneManager, sceneNodeBB.MinCorner, sceneNodeBB.MaxCorner, ref allMoved))
							{
								node.Transform(MatrixD2.Translation(allMoved));
								lpenWiresOffset += allMoved;
								offset += allMoved;
							}
						}
						AddLPENWiresConnectionLines(schemeViewModel, lastAddedScene, lpenWiresOffset, gridStep, offset, pageBorderNode, errors);
					}
					else
					{
						// This holds the RCCB node. The MCB goes below it and is wired to its
						// output poles.
						var mainFuseNode = rccbNode;
						var polesCount = PhaseConnection.GetPolesCount(mainFuseNode.Tag as Product, ProjectView);
						var rccbDragPoint = schemeViewModel.SelectDragPoint(mainFuseNode);
						var mcbFirstPolePosition = rccbDragPoint;
						// The MCB's first pole sits six grid steps plus the RCCB's height below
						// the RCCB drag point, floored to the grid. Example: step 5, drag Y 200,
						// height 40 gives 200 − 70 = 130.
						mcbFirstPolePosition.X2 -= ((gridStep * 6) + Helper.GetBoundingBoxOfGeometryNodes(mainFuseNode, false, false).HalfSize.X2 * 2);
						mcbFirstPolePosition.X2 = mcbFirstPolePosition.X2.FloorToMultiple(gridStep, 12);
						var collidedWithMainFuse = false;

						// When the RCCB's drag point lies left of the chosen border and the MCB
						// would start inside used space, the MCB is moved past the free-space
						// offset and wired from the side.
						if (pageBorderNode.GlobalBoundingBox.MinCorner.X1 > rccbDragPoint.X1 && mcbFirstPolePosition.X1 < freeSpaceOffset)
						{
							mcbFirstPolePosition.X1 = freeSpaceOffset.CeilingToMultiple(gridStep) + gridStep;
							collidedWithMainFuse = true;
						}
						var targetMainFuseFirstPolePosition = rccbDragPoint;
						targetMainFuseFirstPolePosition.X2 -= (Helper.GetBoundingBoxOfGeometryNodes(mainFuseNode, false, false).HalfSize.X2 * 2);

						// The MCB's box at its target position, used to probe for collisions
						// before the node is actually moved.
						var minCorner = node.GlobalBoundingBox.MinCorner + (mcbFirstPolePosition - dragPoint);
						var maxCorner = node.GlobalBoundingBox.MaxCorner + (mcbFirstPolePosition - dragPoint);

						// Any shift caused by overlap also switches to side wiring.
						collidedWithMainFuse |= MoveToTheRight(gridStep, allSceneNodes, node, sceneManager, minCorner, maxCorner, ref mcbFirstPolePosition);

						// Passed on as preferVerticalDirection. It stays false in this flow.
						var alsoBottom = false;
						node.Transform(MatrixD2.Translation(mcbFirstPolePosition - dragPoint));
						// Must run after the node is moved, because it shifts the node and the
						// pole position together.
						MoveMCBUnderFirstConnectedContact(schemeViewModel, node, rccbDragPoint, ref mcbFirstPolePosition, gridStep);
						if (collidedWithMainFuse)
						{
							AddSideComponentConnectionLines(schemeViewModel, lastAddedScene, mcbFirstPolePosition, targetMainFuseFirstPolePosition, gridStep, alsoBottom, errors);
						}
						else
						{
							// The RCCB's output poles are its drag point lowered by the height of
							// its geometry.
							var topDragPoint = rccbDragPoint - new Vector2(0, Helper.GetBoundingBoxOfGeometryNodes(mainFuseNode, false, false).HalfSize.X2 * 2);
							AddVerticalComponentConnectionLines(schemeViewModel, lastAddedScene, rccbDragPoint, topDragPoint, ref mcbFirstPolePosition, gridStep, node, alsoBottom, errors);
						}
					}
					// hasMemo stops the product memo from also being added as separate text after
					// the loop.
					if (ShouldAddLoad(Model))
					{
						var dragPointFirstPole = schemeViewModel.SelectDragPoint(node);
						AddLoad(schemeViewModel, dragPointFirstPole, node, gridStep, _poleCount, Model);
						SetMemo(node);
						hasMemo = true;
					}
				}
				schemeViewModel.Editor.OnSceneViewerMouseLeftButtonClick();
				// When no load was drawn, a non-empty product memo is added to the scene on its
				// own.
				if (!hasMemo)
				{
					var memo = Model.Value<IMultiCulture<string>>(LorsaRa.Products.Helper.MemoProperty);
					if (!string.IsNullOrEmpty(memo?.Current))
					{
						ProductMemoViewModel.AddMemoToScene(schemeViewModel, Model, memo.Current);
					}
				}
				if (errors.Count > 0)
				{
					// All connection failures are reported together in one message box, one per
					// line.
					NavigationService.Current.ShowErrorMessageBox(errors.ToText(null, "\n"));
				}
			}
			NavigateBack(true);
		}
		private SchemeViewModel GetSchemeViewModel()
		{
			// Any view other than the three-pole scheme uses the one-pole scheme view model.
			return ProjectView == ProjectView.ThreePoleScheme ? _projectViewModel.ThreePoleSchemeViewModel : _projectViewModel.OnePoleSchemeViewModel;
		}
		/// <summary>
		/// For each phase from poleCount up to the fifth that has no bottom point yet, a point ten
		/// steps below the fuse bottom is taken, floored to the grid. It is pushed right while
		/// occupied and kept at least one step right of any point of an earlier phase. Example:
		/// step 5, N at X 100 ⇒ PE goes to at least 105. Each point is wired to its busbar.
		/// </summary>
		private void GenerateAndConnectBottomPoints(double gridStep, SchemeViewModel schemeViewModel, PageBorderNode pageBorderNode, ISceneNode<Vector2> scene, List<string> errors, Vector2 lpenWiresOffset, Vector2 mainFuseBottomPoint, string[] phases, List<Tuple<Vector2, string>> bottomPoints, Vector2 offset, int poleCount)
		{
			var count = phases.Length;
			if (count > 5)
			{
				count = 5;
			}
			for (int i = poleCount; i < count; i++)
			{
				var phase = phases[i];
				if (!bottomPoints.Any(ii => ii.Item2 == phase))
				{
					var conPoint = mainFuseBottomPoint - new Vector2(0, gridStep * 10);
					conPoint.X2 = conPoint.X2.FloorToMultiple(gridStep, 12);
					var bottomPoint = conPoint;
					while (bottomPoints.Any(ii => ii.Item1.VectorEqual(bottomPoint, 0.001)))
					{
						bottomPoint.X1 += gridStep;
						conPoint.X1 += gridStep;
					}
					var phaseIndex1 = Array.IndexOf(phases, phase);
					foreach (var alreadyThere in bottomPoints)
					{
						var phaseIndex2 = Array.IndexOf(phases, alreadyThere.Item2);
						if (phaseIndex2 < phaseIndex1)
						{
							var myX = alreadyThere.Item1.X1 + gridStep;
							if (myX > bottomPoint.X1 || myX > conPoint.X1)
							{
								bottomPoint.X1 = conPoint.X1 = myX;
							}
						}
					}
					bottomPoints.Add(Tuple.Create(bottomPoint, phase));
					var contact = CreateLPENWireConnection(schemeViewModel, conPoint, lpenWiresOffset, phase, 0, gridStep, pageBorderNode, true);
					AddConnectionLine(schemeViewModel, scene, contact, PhaseConnection.Contact4, errors);
				}
			}
		}
		/// <summary>
		/// Shifts the MCB right so its first connected contact lies directly under the RCCB pole
		/// carrying the same phase. Nothing moves when no contact is connected, the RCCB lacks that
		/// phase, or the gap is half a step or less. Leftward gaps are never applied.
		/// </summary>
		private void MoveMCBUnderFirstConnectedContact(SchemeViewModel schemeViewModel, ISceneNode<Vector2> node, Vector2 rccbDragPoint, ref Vector2 mcbFirstPolePosition, double gridStep)
		{
			var rccbPhases = GetConnectedPhases(schemeViewModel, rccbDragPoint, gridStep, 4);
			var firstContactConnectedIndex = PhaseConnection.GetIndexOfFirstConnectedContact();
			if (firstContactConnectedIndex < 0)
			{
				return;
			}
			var offset = rccbPhases.IndexOf(PhaseConnection.GetContact(firstContactConnectedIndex));
			if (offset < 0)
			{
				return;
			}
			var v1 = mcbFirstPolePosition + new Vector2(gridStep * firstContactConnectedIndex, 0);
			var v2 = rccbDragPoint + new Vector2(gridStep * offset, 0);
			var diff = v2 - v1;
			diff.X2 = 0;
			if (diff.X1 > gridStep / 2)
			{
				node.Transform(MatrixD2.Translation(diff));
				mcbFirstPolePosition += diff;
			}
		}
		/// <summary>
		/// A blank or whitespace memo leaves the product's memo unchanged.
		/// </summary>
		private void SetMemo(ISceneNode<Vector2> node)
		{
			var memo = OutputLoadConnection?.Text;
			if (string.IsNullOrEmpty(memo) || string.IsNullOrWhiteSpace(memo))
			{
				return;
			}
			var product = node.Tag as Product;
			product.SetValueFast(LorsaRa.Products.Helper.MemoProperty, new MultiCulture<string>(memo));
		}
		/// <summary>
		/// Adds an output symbol for the pole count; GetPoleCount throws outside 1–4. Its drag
		/// point is placed two steps below the MCB's bottom, with Y rounded to the grid. The memo
		/// text goes one step below the symbol's box, and one straight line per pole joins the MCB
		/// bottom to the symbol. Empty text adds nothing.
		/// </summary>
		private void AddLoad(SchemeViewModel schemeViewModel, Vector2 mcbFirstPolePosition, ISceneNode<Vector2> node, double gridStep, int poleCount, LorsaRa.Products.Product product)
		{
			var text = OutputLoadConnection?.Text;
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			var sceneManager = schemeViewModel.Editor.SceneManager;
			var outputNode = CalreLor.Core.AddLoadWizard.ViewModel.CreateOutputNode(SchemeDraftingViewModel.GetPoleCount(poleCount), null, schemeViewModel.DefaultColor);
			var drag = schemeViewModel.SelectDragPoint(outputNode);
			var sourceOffset = mcbFirstPolePosition - new Vector2(0, Helper.GetBoundingBoxOfGeometryNodes(node, false, false).HalfSize.X2 * 2);
			var delta = sourceOffset - drag;
			delta = delta - new Vector2(0, gridStep * 2);
			delta.X2 = delta.X2.RoundToMultiple(gridStep);
			var transform = MatrixD2.Translation(delta);
			outputNode.Transformation = transform;
			sceneManager.Scene.Children.Add(outputNode);

			Vector2 memoPosition;
			var box = Helper.GetBoundingBoxOfGeometryNodes(outputNode, false, true);
			if (box != null)
			{
				memoPosition = box.Position - new Vector2(0.0, box.HalfSize.X2 + gridStep);
			}
			else
			{
				memoPosition = outputNode.GlobalTransformation.ToMatrixD2().Offset;
			}
			var loadTextNode = ProductMemoViewModel.CreateMemoNode(product, text, memoPosition);
			sceneManager.Scene.Children.Add(loadTextNode);
			
			// Converts the symbol's drag point to scene coordinates, so the lines end on the
			// placed symbol.
			transform.TransformPoint(ref drag);
			for (int p = 0; p < poleCount; p++)
			{
				var connectFrom = drag + new Vector2(gridStep * p, 0);
				var connectTo = sourceOffset + new Vector2(gridStep * p, 0);
				var firstLastContactLine = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(connectFrom, connectTo), Core.Helper.CreateCurveMaterial());
				AddConnectionLine(schemeViewModel, sceneManager.Scene, firstLastContactLine, null, null);
			}
			schemeViewModel.AddPointsAndChangeMaterial(outputNode.Children.OfType<IGeometryNode<Vector2>>());
			foreach (var node1 in outputNode.Children.OfType<IGeometryNode<Vector2>>())
			{
				schemeViewModel.TrySetMaterialFromConnectedSymbolLine(node1);
			}
		}
		/// <summary>
		/// Wires the four contacts, at indexes 0–3, straight to their busbar rows without cutting
		/// the wires. Empty contacts create nothing and report no error.
		/// </summary>
		private void AddLPENWiresConnectionLines(SchemeViewModel schemeViewModel, ISceneNode<Vector2> scene, Vector2 lpenWiresOffset, double gridStep,
			Vector2 targetPoint, PageBorderNode pageBorderNode, List<string> errors)
		{
			var contact = CreateLPENWireConnection(schemeViewModel, targetPoint, lpenWiresOffset, PhaseConnection.Contact1, 0, gridStep, pageBorderNode, false);
			AddConnectionLine(schemeViewModel, scene, contact, PhaseConnection.Contact1, errors);

			contact = CreateLPENWireConnection(schemeViewModel, targetPoint, lpenWiresOffset, PhaseConnection.Contact2, 1, gridStep, pageBorderNode, false);
			AddConnectionLine(schemeViewModel, scene, contact, PhaseConnection.Contact2, errors);

			contact = CreateLPENWireConnection(schemeViewModel, targetPoint, lpenWiresOffset, PhaseConnection.Contact3, 2, gridStep, pageBorderNode, false);
			AddConnectionLine(schemeViewModel, scene, contact, PhaseConnection.Contact3, errors);

			contact = CreateLPENWireConnection(schemeViewModel, targetPoint, lpenWiresOffset, PhaseConnection.Contact4, 3, gridStep, pageBorderNode, false);
			AddConnectionLine(schemeViewModel, scene, contact, PhaseConnection.Contact4, errors);
		}
		/// <summary>
		/// For each contact whose phase the RCCB carries, routes a polyline from the MCB contact to
		/// the matching RCCB output pole. Phases the RCCB lacks, and routes that cannot be
		/// generated, are skipped without an error.
		/// </summary>
		private void AddVerticalComponentConnectionLines(SchemeViewModel schemeViewModel, ISceneNode<Vector2> scene, Vector2 rccbDragPoint, Vector2 rccbFirstPolePosition, ref Vector2 mcbFirstPolePosition, double gridStep,
			ISceneNode<Vector2> sceneNode, bool preferVerticalDirection, List<string> errors)
		{
			var rccbPhases = GetConnectedPhases(schemeViewModel, rccbDragPoint, gridStep, 4);
			for (int i = 0; i < 4; i++)
			{
				var phase = PhaseConnection.GetContact(i);
				if (!string.IsNullOrEmpty(phase))
				{
					var offset = rccbPhases.IndexOf(phase);
					if (offset >= 0)
					{
						var v1 = mcbFirstPolePosition + new Vector2(gridStep * i, 0);
						var v2 = rccbFirstPolePosition + new Vector2(gridStep * offset, 0);
						var points = new List<Vector2>();
						if (SmartLineNodeFactory.GeneratePolylinePoints(schemeViewModel.Editor.SceneManager, v1, v2, preferVerticalDirection, points))
						{
							var node = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Polyline(new NotifyChangeList<Vector2>(points, true)), Core.Helper.CreateCurveMaterial());
							AddConnectionLine(schemeViewModel, scene, node, phase, errors);
						}
					}
				}
			}
		}
		/// <summary>
		/// Unlike the vertical variant, any non-empty contact that cannot be routed is reported as
		/// an error.
		/// </summary>
		private void AddSideComponentConnectionLines(SchemeViewModel schemeViewModel, ISceneNode<Vector2> scene, Vector2 mcbFirstPolePosition, Vector2 rccbFirstPolePosition, double gridStep, bool preferVerticalDirection, List<string> errors)
		{
			var phases = new string[] { PhaseConnection.Contact1, PhaseConnection.Contact2, PhaseConnection.Contact3, PhaseConnection.Contact4 };
			for (int i = 0; i < phases.Length; i++)
			{
				var node = CreateSideWireConnection(mcbFirstPolePosition, rccbFirstPolePosition, phases[i], i, gridStep, schemeViewModel, preferVerticalDirection);
				AddConnectionLine(schemeViewModel, scene, node, phases[i], errors);
			}
		}
		private void OnCancel()
		{
			NavigateBack(false);
		}
		/// <summary>
		/// A drawn line is added, gets its points and material from connected symbols, and is split
		/// where it crosses page borders. A null line with a phase records a failure message. A
		/// null error list suppresses the message.
		/// </summary>
		private static void AddConnectionLine(SchemeViewModel schemeViewModel, ISceneNode<Vector2> scene, IGeometryNode<Vector2> connectionNode, string connectedPhase, List<string> errors)
		{
			if (connectionNode != null)
			{
				scene.Children.Add(connectionNode);
				schemeViewModel.AddPointsAndChangeMaterial(new[] { connectionNode });
				schemeViewModel.TrySetMaterialFromConnectedSymbolLine(connectionNode);
				schemeViewModel.CutAcrossPageBorderNodeBoundaries(connectionNode);
			}
			else if (!string.IsNullOrEmpty(connectedPhase) && errors != null)
			{
				errors.Add(ResourceValue<string>.GetValue("FailedToConnectTo") + connectedPhase);
			}
		}
		/// <summary>
		/// Ends the wire on the busbar row for the phase. If a wire tagged with that phase passes
		/// exactly through the target, a straight line is returned. Otherwise the page border is
		/// searched for such a wire, and a polyline runs to its top-right corner. Returns null for
		/// an empty phase or when no matching wire exists.
		/// </summary>
		private IGeometryNode<Vector2> CreateLPENWireConnection(SchemeViewModel schemeViewModel, Vector2 firstContactPosition,
			Vector2 lpenWiresOffset, string phase, int contactIndex, double gridStep, PageBorderNode pageBorderNode, bool cutPhaseWire)
		{
			if (string.IsNullOrEmpty(phase))
			{
				return null;
			}
			var sceneManager = schemeViewModel.Editor.SceneManager;
			Vector2 v1 = firstContactPosition + new Vector2(gridStep * contactIndex, 0);
			// Example: top busbar Y 285, step 5, N on row 3 gives 285 − 15 = 270.
			var v2 = new Vector2(v1.X1, lpenWiresOffset.X2 - gridStep * GetPhaseRow(phase));
			var bvh = sceneManager.BoundingVolumeHierarchy;
			var intersectables = new List<ISceneNode<Vector2>>();
			bvh.AddIntersectables(intersectables, ref v2, 0.000000000001);
			for (int i = intersectables.Count - 1; i >= 0; i--)
			{
				var node = intersectables[i] as IGeometryNode<Vector2>;
				if (node?.Intersectable == null || !node.Intersectable.Intersects(v2, 0.000000000001))
				{
					intersectables.RemoveAt(i);
				}
			}
			var match = intersectables.FirstOrDefault(n => n.Value<string>(Helper.PhaseWireTagProperty) == phase);
			if (match != null)
			{
				// we want to break the line to the wire
				if (cutPhaseWire)
				{
					var geometryNode = (match as IGeometryNode<Vector2>).Geometry as Line;
					if (geometryNode != null)
					{
						var targetPoint = v2;
						// The target is moved into the wire's local space, and both wire ends are
						// shifted by the same difference. The busbar then starts at the connection
						// point and keeps its length.
						match.GlobalTransformation?.Inverse?.TransformPoint(ref targetPoint);
						var diff = geometryNode.Start - targetPoint;
						geometryNode.Start = targetPoint;
						geometryNode.End = geometryNode.End - diff;
					}
				}
				IGeometryNode<Vector2> ret = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(v1, v2), Core.Helper.CreateCurveMaterial());
				return ret;
			}
			schemeViewModel.AddNodesInPageBorder(pageBorderNode, intersectables);
			match = intersectables.FirstOrDefault(n => n.Value<string>(Helper.PhaseWireTagProperty) == phase);
			if (match != null)
			{
				var v3 = match.GlobalBoundingBox.MaxCorner;
				return LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Polyline(new[] { v1, v2, v3 }), Core.Helper.CreateCurveMaterial());
			}
			return null;
		}
		/// <summary>
		/// Collects top-level nodes tagged with an RCCB, sorted by the scene-position comparer. All
		/// three outputs are null when none exist.
		/// </summary>
		private void GetRCCBs(IList<ISceneNode<Vector2>> allNodes, out ISceneNode<Vector2> rccbNode, out Product rccb, out Product[] availableRCCBs)
		{
			var rccbNodes = new List<ISceneNode<Vector2>>();
			if (allNodes != null)
			{
				foreach (var node in allNodes)
				{
					if (node.Tag is Product && Helper.IsRCCB(node.Tag as Product))
					{
						rccbNodes.Add(node);
					}
				}
			}
			if (rccbNodes.Count > 0)
			{
				rccbNodes.Sort(Helper.SceneNodePositionComparer);
				rccbNode = rccbNodes.Last(); // for example I want to connect to point 4 even if 1,2,3 are not connected to anything! Better than inverting the sorting direction IMHO.
				availableRCCBs = rccbNodes.Select(n => n.Tag as Product).ToArray();
				rccb = rccbNode.Tag as Product;
			}
			else
			{
				rccbNode = null;
				rccb = null;
				availableRCCBs = null;
			}
		}
		/// <summary>
		/// Builds the choices from an empty entry plus five pole slots read at the RCCB's poles;
		/// slots beyond its pole count stay empty. The choice list is de-duplicated, but contacts
		/// are assigned from the list as read. Example: RCCB L1, L2, L3, N and a two-pole MCB that
		/// connects to N gives L1, L2, then contact 2 becomes N.
		/// </summary>
		private void SetupPhaseConnections(ISceneNode<Vector2> rccbNode, Product rccb)
		{
			var scheme = GetSchemeViewModel();
			var gridStep = ApplicationSettings.Instance.GetValue<double>(Helper.SchemeGridStepProperty);
			var rccbPoleCount = PhaseConnection.GetPolesCount(rccb, ProjectView);
			var mcbPoleCount = PhaseConnection.GetPolesCount(Model, ProjectView);
			var rccbFirstPoleCenter = scheme.SelectDragPoint(rccbNode);
			var phases = new List<string>(5);
			phases.Add(string.Empty);
			for (int i = 0; i <= 4; i++)
			{
				if (i <= rccbPoleCount - 1)
				{
					phases.Add(GetContact(scheme, rccbFirstPoleCenter + new Vector2(gridStep * i, 0)));
				}
				else
				{
					phases.Add(string.Empty);
				}
			}
			PhaseConnection = new PhaseConnection(_poleCount, phases.Distinct().ToArray());
			if (_poleCount > 0)
			{
				PhaseConnection.Contact1 = phases[1];
			}
			if (_poleCount > 1)
			{
				PhaseConnection.Contact2 = phases[2];
			}
			if (_poleCount > 2)
			{
				PhaseConnection.Contact3 = phases[3];
			}
			if (_poleCount > 3)
			{
				PhaseConnection.Contact4 = phases[4];
			}
			if (phases.Contains("N"))
			{
				// Applies only when no contact is already N. The MCB's last pole is switched to N.
				if (PhaseConnection.ShouldConnectToN(Model.Value<string>(Helper.PoleCountProperty)))
				{
					if (!(PhaseConnection.Contact1 == "N") && !(PhaseConnection.Contact2 == "N") && !(PhaseConnection.Contact3 == "N") && !(PhaseConnection.Contact4 == "N"))
					{
						if (mcbPoleCount == 1)
						{
							PhaseConnection.Contact1 = "N";
						}
						else if (mcbPoleCount == 2)
						{
							PhaseConnection.Contact2 = "N";
						}
						else if (mcbPoleCount == 3)
						{
							PhaseConnection.Contact3 = "N";
						}
						else if (mcbPoleCount == 4)
						{
							PhaseConnection.Contact4 = "N";
						}
					}
				}
				// Whenever the RCCB carries N, a terminal from the catalog set always has contact
				// 1 set to N.
				if (ShouldDrawSchemeForTerminal(Model))
				{
					PhaseConnection.Contact1 = "N";
				}
			}
		}
		private void OnComponentConnectionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ComponentConnection.Model))
			{
				var rccb = ComponentConnection.Model;
				var allNodes = new List<ISceneNode<Vector2>>();
				Helper.AddSceneNodeAppearances(rccb, ProjectView, allNodes);
				// Top-level appearances are removed, so the first remaining node that has a parent
				// is used as the RCCB node. Nothing changes when none remain.
				allNodes.Remove(n => n.Parent == null);
				if (allNodes.Count > 0)
				{
					SetupPhaseConnections(allNodes[0], rccb);
				}
			}
		}
		private static string GetContact(SchemeViewModel schemeViewModel, Vector2 testedPoint)
		{
			// Maps "nothing connected" to the empty "not connected" choice.
			return schemeViewModel.GetConnectedPhase(testedPoint) ?? string.Empty;
		}
		private static double GetFreeSpaceOffset(IBoundingBox<Vector2> pageBorderBB, double gridStep)
		{
			// Example: left edge 12, step 5 gives 17, rounded up to 20.
			return (pageBorderBB.MinCorner.X1 + gridStep).CeilingToMultiple(gridStep);
		}
		/// <summary>
		/// Places the node two steps right of the busbar start. It goes five steps down, or 15 for
		/// an RCCB/MCB set and 10 for a main fuse. It is then pushed one step past the free space
		/// when it would start inside it. Example: busbar (20, 285), step 5, main fuse, free space
		/// 42 gives (45 + 5, 235) = (50, 235).
		/// </summary>
		private static Vector2 GetOffsetForNodeConnectedToLPEN(ISceneNode<Vector2> sceneNode, double gridStep, Vector2 lpenWiresOffset,
			double freeSpaceOffset)
		{
			var minusXValue = -gridStep * 5;
			if (Helper.IsRCCBMCBSet(sceneNode.Tag as Product))
			{
				minusXValue = -gridStep * 15;
			}
			else if (Helper.IsMainFuse(sceneNode.Tag as Product))
			{
				minusXValue = -gridStep * 10;
			}
			var offset = lpenWiresOffset + new Vector2(gridStep * 2, minusXValue);
			if (offset.X1 < freeSpaceOffset)
			{
				offset.X1 = freeSpaceOffset.CeilingToMultiple(gridStep) + gridStep;
			}
			return offset;
		}
		/// <summary>
		/// Probes the box repeatedly and shifts the box and the position one grid step right while
		/// anything overlaps. Direct children of page borders and the node with its descendants are
		/// ignored. Returns whether any shift happened. nodes is scratch space and is empty on
		/// return. Only X1 changes.
		/// </summary>
		private static bool MoveToTheRight(double gridStep, List<ISceneNode<Vector2>> nodes, ISceneNode<Vector2> node, ISceneManager<Vector2> sceneManager,
			Vector2 minCorner, Vector2 maxCorner, ref Vector2 mcbFirstPolePosition)
		{
			var collidedWithMainFuse = false;
			do
			{
				nodes.Clear();
				sceneManager.BoundingVolumeHierarchy.AddIntersectables(nodes, ref minCorner, ref maxCorner, 0.001);
				nodes.Remove(n => n.Parent is PageBorderNode);
				nodes.Remove(n => n.WithParents().Contains(node));
				if (nodes.Count > 0)
				{
					mcbFirstPolePosition = mcbFirstPolePosition + new Vector2(gridStep,0);
					minCorner = minCorner + new Vector2(gridStep, 0);
					maxCorner = maxCorner + new Vector2(gridStep, 0);
					collidedWithMainFuse = true;
				}
			}
			while (nodes.Count > 0);
			return collidedWithMainFuse;
		}
	}
}
