/*
 * Manages the set of open electrical-enclosure projects and the commands that act across them. It
 * covers copy and paste of scene nodes between views, printing, label printing, CSV import,
 * favourites, settings, logout and the first-load startup sequence. Two dispatcher timers write
 * periodic backups of changed projects and remind the user to save. Saving first renders a
 * thumbnail of the front view: PrepareThumbnailBitmapAndSave stores the view state in fields, and
 * BitmapRenderingDone restores it, stores the image and then calls the base save.
 * Application-setting changes restart the reminder timer and recolour every open project so that
 * drawing colours contrast with the configured backgrounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using LorsaRa.Products;
using LorsaRa.UI.WPF;
using LorsaRa.Common;
using LorsaRa.Common.Actions;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Documents;
using LorsaRa.Common.MVVM;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Sharpdx.Direct3D9;
using LorsaRa.UI.WPF.Reports;
using Microsoft.Extensions.DependencyInjection;
using CalreLor.Core.CabinetPropertiesWizard;
using CalreLor.Core.ProductCatalogs;
using CalreLor.Core.ServerServices;
using ViewHost = LorsaRa.UI.WPF.MVVM.ViewHost;

namespace CalreLor.Core.Project
{
	/// <summary>
	/// View model of projects.
	/// </summary>
	public class ProjectsViewModel : LorsaRa.Data.Project.ProjectsViewModel
	{
		#region private members

		/// <summary>
		/// Project being saved while the thumbnail renders; set in PrepareThumbnailBitmapAndSave
		/// and cleared in BitmapRenderingDone.
		/// </summary>
		private ProjectViewModel _savingProjectViewModel;
		/// <summary>
		/// Stays null until OnePoleSchemeSymbols is first read; from then on the list exists and is
		/// filled in the background.
		/// </summary>
		private NotifyChangeList<ISceneNode<Vector2>> _onePoleSchemeSymbols;
		private NotifyChangeList<ISceneNode<Vector2>> _threePoleSchemeSymbols;

		/// <summary>
		/// Fires every five minutes, as set in the constructor, and writes backup copies of changed
		/// projects; Clear sets it to null, which BackupTimeSpan and the tick handler check.
		/// </summary>
		private DispatcherTimer _projectBackupTimer;
		/// <summary>
		/// Interval comes from the SaveReminderDelay setting in minutes; the timer stays stopped
		/// when that setting is zero or less.
		/// </summary>
		private DispatcherTimer _saveReminderTimer;
		/// <summary>
		/// Created on the first print and reused for every later report.
		/// </summary>
		private ReportViewer _reportViewer;
		/// <summary>
		/// Backs ShowPartList; starts as true in the constructor.
		/// </summary>
		private bool _showPartList;
		/// <summary>
		/// Makes OnLoaded run its startup work only once.
		/// </summary>
		private bool _loaded;
		/// <summary>
		/// Camera that the front view had before the thumbnail camera replaced it; put back in
		/// BitmapRenderingDone.
		/// </summary>
		private ICameraNode<Vector2> _savingCamera;
		/// <summary>
		/// Front-view selection taken off before the thumbnail render and put back afterwards, so
		/// selection highlighting is left out of the image.
		/// </summary>
		private ISceneNode<Vector2>[] _savingSelectedNodes;
		/// <summary>
		/// Tells BitmapRenderingDone whether to finish with Save As or with a plain Save.
		/// </summary>
		private bool _saveAs;
		/// <summary>
		/// One cloning context shared by every paste and appearance replacement in this class,
		/// since the field is static.
		/// </summary>
		private static SceneNodeCloningContext _nodeCloningContext = new SceneNodeCloningContext(true, false);
		private IWebshopService _webshopService;

		#endregion

		#region public members

		/// <summary>
		/// Clipboard data.
		/// </summary>
		public class ClipboardData
		{
			/// <summary>
			/// Holds the result of a copy. ProjectView records the view the nodes came from, and
			/// OnCanPaste allows a paste only into that same view. Project lets Close drop the
			/// clipboard when its project is closed.
			/// </summary>
			public ClipboardData(ISceneNode<Vector2>[] sceneNodes, ProjectView projectView, Project project)
			{
				this.SceneNodes = sceneNodes;
				this.ProjectView = projectView;
				this.Project = project;
			}

			/// <summary>
			/// Gets the copied nodes.
			/// </summary>
			public ISceneNode<Vector2>[] SceneNodes { get; }

			/// <summary>
			/// Gets project view.
			/// </summary>
			public ProjectView ProjectView { get; }

			/// <summary>
			/// Gets project.
			/// </summary>
			public Project Project { get; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectsViewModel"/> class.
		/// </summary>
		public ProjectsViewModel(CatalogsContainer catalogsContainer, IWebshopService webshopService)
		{
			// Only the catalogs container is checked; webshopService is stored as given and passed
			// on to each new ProjectViewModel.
			ValidationHelper.ValidateNonNullArgument(catalogsContainer, "catalogsContainer");
			this._showPartList = true;
			this.CatalogsContainer = catalogsContainer;
			this._webshopService = webshopService;

			// Confirming a catalog selection adds the chosen products to the current project; see
			// OnCatalogsContainerSelectionConfirmed.
			this.CatalogsContainer.SelectionConfirmed += this.OnCatalogsContainerSelectionConfirmed;

			this._projectBackupTimer          = new DispatcherTimer();
			// Five minutes between backup passes, until BackupTimeSpan changes it.
			this._projectBackupTimer.Interval = new TimeSpan(0, 0, 5, 0, 0);
			this._projectBackupTimer.Tick     += this.OnBackupTimerTick;
			this._projectBackupTimer.Start();

			this._saveReminderTimer      =  new DispatcherTimer();
			this._saveReminderTimer.Tick += this.OnSaveReminderTimerTick;
			// Reads the reminder delay and starts the timer only when the delay is positive.
			this.SetupSaveReminderTimer();

			// This subscription is removed in Clear; until then every settings change restarts the
			// reminder timer and recolours all projects.
			ApplicationSettings.Instance.PropertyChanged += this.OnApplicationSettingsChanged;
		}

		#endregion

		#region public properties

		/// <summary>
		/// Gets container with catalogs.
		/// </summary>
		public CatalogsContainer CatalogsContainer { get; private set; }

		/// <summary>
		/// Gets clipboard data.
		/// </summary>
		public ClipboardData Clipboard { get; private set; }

		/// <summary>
		/// Gets the symbols for one pole scheme.
		/// </summary>
		public IList<ISceneNode<Vector2>> OnePoleSchemeSymbols
		{
			// The first read starts an async load and returns the list while it is still empty.
			// The list is filled later and raises a reset notification when done, so bound views
			// must react to that reset.
			get
			{
				if (this._onePoleSchemeSymbols is null)
				{
					this.LoadOnePoleSchemeSymbolsAsync();
				}

				return this._onePoleSchemeSymbols!;
			}
		}

		/// <summary>
		/// Gets the symbols for three pole scheme.
		/// </summary>
		public IList<ISceneNode<Vector2>> ThreePoleSchemeSymbols
		{
			// Lazily loaded in the same way as OnePoleSchemeSymbols, but without the general
			// symbols.
			get
			{
				if (this._threePoleSchemeSymbols is null)
				{
					this.LoadThreePoleSchemeSymbolsAsync();
				}

				return this._threePoleSchemeSymbols!;
			}
		}

		/// <summary>
		/// Project backup timer span.
		/// </summary>
		public TimeSpan BackupTimeSpan
		{
			// Returns TimeSpan.MaxValue once Clear has released the timer, and a set after that
			// point has no effect.
			get { return this._projectBackupTimer?.Interval ?? TimeSpan.MaxValue; }
			set
			{
				if (this._projectBackupTimer is not null)
				{
					this._projectBackupTimer.Interval = value;
				}
			}
		}

		/// <summary>
		/// Determines if the part list can be shown.
		/// </summary>
		public bool ShowPartList
		{
			get { return this._showPartList; }
			// The second argument tells SetValue whether the value changed; false is passed when
			// the value equals the current one.
			set { this.SetValue(nameof(this.ShowPartList), this._showPartList != value, value, ref this._showPartList); }
		}

		#endregion

		#region public methods

		/// <summary>
		/// Clears clipboard.
		/// </summary>
		public void ClearClipboard()
		{
			this.Clipboard = null;
		}

		#endregion

		#region overridden and command methods

		/// <summary>
		/// Tears down in this order: settings subscription, both timers (stopped and unhooked
		/// before being dropped), the base state, then the catalog subscription and the clipboard.
		/// </summary>
		public override void Clear()
		{
			LorsaRa.Common.ApplicationSettings.Instance.PropertyChanged -= this.OnApplicationSettingsChanged;

			if (this._projectBackupTimer is not null)
			{
				this._projectBackupTimer.Stop();
				this._projectBackupTimer.Tick -= this.OnBackupTimerTick;
				this._projectBackupTimer = null;
			}

			if (this._saveReminderTimer is not null)
			{
				this._saveReminderTimer.Stop();
				this._saveReminderTimer.Tick -= this.OnSaveReminderTimerTick;
				this._saveReminderTimer = null;
			}

			base.Clear();
			this.CatalogsContainer.SelectionConfirmed -= this.OnCatalogsContainerSelectionConfirmed;
			this.CatalogsContainer = null;
			this.Clipboard = null;
		}

		/// <summary>
		/// Tests, if copy can be executed.
		/// </summary>
		public bool OnCanCopy()
		{
			// Copy needs a current project of this type with at least one selected node.
			var projectViewModel = this.CurrentProjectViewModel as ProjectViewModel;
			if (projectViewModel is null)
			{
				return false;
			}

			return !projectViewModel.SelectedNodes.IsNullOrEmpty();
		}

		/// <summary>
		/// Copies nodes and products.
		/// </summary>
		public void OnCopy()
		{
			var projectViewModel = this.CurrentProjectViewModel as ProjectViewModel;
			if (projectViewModel is null)
			{
				return;
			}

			// The clipboard keeps the node instances themselves in an array, not clones; cloning
			// happens in OnPaste.
			this.Clipboard = new ClipboardData(projectViewModel.SelectedNodes.ToArray(), projectViewModel.CurrentView, projectViewModel.Model);
		}

		/// <summary>
		/// Tests, if paste can be executed.
		/// </summary>
		/// <returns></returns>
		public bool OnCanPaste()
		{
			// Paste is refused when the clipboard is empty, when there is no current project view
			// model of this type, or when the current view differs from the view the nodes were
			// copied from.
			if (this.Clipboard is null || this.Clipboard.SceneNodes.IsNullOrEmpty())
			{
				return false;
			}

			var projectViewModel = AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel.CurrentProjectViewModel as ProjectViewModel;
			if (projectViewModel is null)
			{
				return false;
			}

			return this.Clipboard.ProjectView == projectViewModel.CurrentView;
		}

		/// <summary>
		/// Pastes copied nodes and products.
		/// </summary>
		public void OnPaste()
		{
			var projectViewModel = AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel.CurrentProjectViewModel as ProjectViewModel;
			if (projectViewModel is null)
			{
				return;
			}

			var project = projectViewModel.Model;
			if (project is null)
			{
				return;
			}

			// A single undo transaction covers the whole paste. Each early exit below disposes it.
			// When the nodes are positioned by dragging, it is handed to the view view model
			// instead.
			var transactionRecord = projectViewModel.Model.ActionStack.BeginTransaction(ResourceValue<string>.GetValue("Paste"));

			var switchgearItem = project.EnclosureItems.Current;
			// When the project has no current enclosure item, a default cabinet is added so that
			// products have somewhere to go.
			if (switchgearItem is null)
			{
				project.AddDefaultCabinet();
				switchgearItem = project.EnclosureItems.Current;
			}

			if (switchgearItem is null)
			{
				transactionRecord.Dispose();
				return;
			}

			var sceneNode = projectViewModel.GetCurrentViewScene();
			if (sceneNode.IsNull())
			{
				transactionRecord.Dispose();
				return;
			}

			var clonedNodes = new List<ISceneNode<Vector2>>();

			var nodes = this.Clipboard.SceneNodes.ToList();
			var position = true;

			double gridStep;
			// The tolerance for ordering by position is half the grid step of the current view.
			// For example, a model grid step of 10 gives a tolerance of 5.
			if (projectViewModel.CurrentViewViewModel is FrontViewViewModel)
			{
				gridStep = ApplicationSettings.Instance.GetValue<double>(CalreLor.Core.Helper.ModelGridStepProperty) / 2.0;
			}
			else
			{
				gridStep = ApplicationSettings.Instance.GetValue<double>(CalreLor.Core.Helper.SchemeGridStepProperty) / 2.0;	
			}
			
			// Orders the nodes so that cabinets come first. If a is a cabinet and b is not,
			// false.CompareTo(true) gives -1 and a goes first. Cabinets keep their order among
			// their siblings; the other nodes are ordered by top-left corner within the grid
			// tolerance.
			nodes.Sort((a, b) =>
			{
				var isCabinet     = CalreLor.Core.Helper.IsCabinetNode(b);
				var result = isCabinet.CompareTo(CalreLor.Core.Helper.IsCabinetNode(a));
				if (result == 0 && isCabinet)
				{
					// This assumes every cabinet node has a non-null Parent.
					// A cabinet node without a parent would throw here.
					result = a.Parent.Children.IndexOf(a).CompareTo(b.Parent.Children.IndexOf(b));
				}
				else if (result == 0)
				{
					result = PositionsComparer.CompareTopLeftCorners(a, b, gridStep);
				}

				return result;
			});

			// Counts the cabinet products pasted. The first one is added as a normal product
			// clone, and each later one is added as an extra cabinet of the same switchgear item.
			int cabinetsPasted = 0;
			foreach (var node in nodes)
			{
				// Nodes that carry a Product are mapped onto appearance nodes of a product in the
				// target project. Other nodes are simply cloned, in the else branch.
				if (node.Tag is Product product)
				{
					ISceneNode<Vector2> appearanceNode;

					ComponentItem pastedComponent = null;
					// The catalog number path locates the matching component item. Element 0 names
					// the cabinet, and the loops below rewrite it to search under other cabinets.
					var componentNumberPath = ComponentItem.ProductCatalogNumberPath(product);
					var productIsCabinet      = CalreLor.Core.Helper.IsCabinet(product);

					if (!productIsCabinet)
					{
						pastedComponent = switchgearItem.FindComponentItem(componentNumberPath);
					}
					else
					{
						// Once any cabinet is pasted, the nodes are not moved to the cursor or
						// dragged, and the transaction is disposed at the end.
						position = false;
					}

					// If the component is not found directly, the path is tried under each cabinet
					// of the current switchgear item in turn.
					if (pastedComponent is null)
					{
						foreach (var cab in switchgearItem.Cabinets)
						{
							componentNumberPath[0] = CalreLor.Core.Helper.GetCatalogNumberOrName(cab);
							pastedComponent        = switchgearItem.FindComponentItem(componentNumberPath);
							if (pastedComponent is not null)
							{
								break;
							}
						}

						if (pastedComponent is null)
						{
							// As a last resort, the nearest non-component ancestor of the copied
							// product is added to the project. It is looked up by catalog number
							// in the database; if it is not found there, the copied ancestor
							// itself is used only when it is a custom product.
							var nonComponentParent = ComponentItem.FindNonComponentParent(product);
							if (nonComponentParent is not null)
							{
								var parentOfProduct = DataSource.Instance.FindProduct(CalreLor.Core.Helper.GetCatalogNumberOrName(nonComponentParent)); 
								if (parentOfProduct is null)
								{
							        if (CalreLor.Core.Helper.IsCustomProduct(nonComponentParent))
							        {
								        parentOfProduct = nonComponentParent;
							        }
								}
								if (parentOfProduct is not null)
								{
									// Non-cabinets and the first cabinet are cloned through
									// AddProductClone. Later cabinets are cloned here, their
									// appearances converted, and they are attached as extra
									// cabinets together with their set components and mandatory
									// accessories.
									if (cabinetsPasted == 0 || !productIsCabinet)
									{
										project.AddProductClone(parentOfProduct);
									}
									else
									{
										parentOfProduct = parentOfProduct.CloneOrDefault();
										CalreLor.Core.Helper.ConvertAppearances(project, transactionRecord.Transaction, parentOfProduct);
										switchgearItem.AddCabinet(parentOfProduct);
										CalreLor.Core.Helper.AddSetComponents(project, parentOfProduct, transactionRecord.Transaction);
										CalreLor.Core.Helper.AddMandatoryAccessories(project, parentOfProduct);
									}

									// After adding, the component is searched again under the
									// current cabinet of the switchgear item.
									componentNumberPath[0] = CalreLor.Core.Helper.GetCatalogNumberOrName(switchgearItem.Cabinet);
									pastedComponent        = switchgearItem.FindComponentItem(componentNumberPath);
									if (productIsCabinet)
									{
										if (cabinetsPasted == 0)
										{
											// After the first cabinet is pasted, the switchgear
											// item is read again from the project and the target
											// scene is taken from it, so later nodes go into that
											// item's scene for the current view.
											switchgearItem = project.EnclosureItems.Current;
											sceneNode      = switchgearItem.GetScene(projectViewModel.CurrentView);
										}

										++cabinetsPasted;
									}
								}
							}
						}
					}

					if (pastedComponent is not null)
					{
						// Only an unused appearance node with the same appearance index as the
						// copied node is accepted. Nodes already taken earlier in this paste are
						// skipped, so two copied nodes never claim the same appearance.
						var appearanceIndex = Helper.FindAppearanceIndex(product, projectViewModel.CurrentView, node);
						appearanceNode = null;

						var unusedNodes = pastedComponent.GetUnusedAppearanceNodes(projectViewModel.CurrentView).ToList();
						if (!unusedNodes.IsNullOrEmpty())
						{
							// The loop runs backwards so that RemoveAt does not shift items that
							// have not been checked yet.
							for (var i = unusedNodes.Count - 1; i >= 0; --i)
							{
								if (appearanceIndex != Helper.FindAppearanceIndex(unusedNodes[i].Tag as Product, projectViewModel.CurrentView, unusedNodes[i]))
								{
									unusedNodes.RemoveAt(i);
								}
							}

							appearanceNode = unusedNodes.FirstOrDefault(n => !clonedNodes.Contains(n));
						}

						if (appearanceNode.IsNull())
						{
							// If there is no free appearance, the loop climbs to the first
							// ancestor that is not flagged as a component. It adds another clone
							// of that ancestor's product, which supplies fresh appearance nodes,
							// and then searches again with the same filter.
							var parentWithProduct = pastedComponent;
							while (parentWithProduct is not null && parentWithProduct.Item.Value<bool>(CalreLor.Core.Helper.IsComponentProperty))
							{
								parentWithProduct = parentWithProduct.Parent;
							}

							if (parentWithProduct is not null)
							{
								var catalogNumber = parentWithProduct.Item.Value<string>(CalreLor.Core.Helper.CatalogNumberProperty);
								var productFromDb = DataSource.Instance.FindProduct(catalogNumber);
								// The database version is preferred and its appearances are
								// downloaded first; otherwise the project's own item is cloned.
								if (productFromDb is not null)
								{
									CalreLor.Core.Helper.DownloadAppearancesIfNeccessary(productFromDb);
									project.AddProductClone(productFromDb);
								}
								else
								{
									project.AddProductClone(parentWithProduct.Item);
								}

								unusedNodes = pastedComponent.GetUnusedAppearanceNodes(projectViewModel.CurrentView).ToList();
								if (!unusedNodes.IsNullOrEmpty())
								{
									for (var i = unusedNodes.Count - 1; i >= 0; --i)
									{
										if (appearanceIndex != Helper.FindAppearanceIndex(unusedNodes[i].Tag as Product, projectViewModel.CurrentView, unusedNodes[i]))
										{
											unusedNodes.RemoveAt(i);
										}
									}

									appearanceNode = unusedNodes.FirstOrDefault(n => !clonedNodes.Contains(n));
								}
							}
						}

						// If both searches failed, appearanceNode is still null here and the node
						// is skipped.
						if (appearanceNode.IsNull())
						{
							continue;
						}

						var pastedProduct = appearanceNode.Tag as Product;
						// The appearance node must be tagged with its Product; an untagged node
						// fails validation here.
						ValidationHelper.ValidateNonNullArgument(pastedProduct, "pastedProduct");

						// For products cut to length, the appearance group is cut to the width of
						// the copied node's geometry. For example, a half-size X of 40 gives a
						// width of 80. The cut group is stored as an additional appearance under
						// the original appearance's name and tag.
						if (CalreLor.Core.Helper.AllowCuttingLength(product) && appearanceNode is GroupNode)
						{
							var boundingBox = node.GetBoundingBoxOfGeometryNodes();
							var groupNode   = ProjectViewViewModel.CutNode(appearanceNode as GroupNode, boundingBox.HalfSize.X1 * 2.0, false);
							if (groupNode is not null)
							{
								var originalAppearance = pastedProduct.Appearances.OfType<SceneNodeAppearance<Vector2>>().First(a => a.SceneNode == appearanceNode);
								pastedProduct.Appearances.Add(new SceneNodeAppearance<Vector2>(groupNode, originalAppearance?.Name, originalAppearance.Tag));
							}
						}

						// Replaces the chosen appearance with a clone of the copied node, so the
						// pasted item looks like the copied one. appearanceNode now refers to that
						// clone.
						CloneNodeAndReplaceAppearance(pastedProduct, node, ref appearanceNode);

						// A memo on the copied product is copied to the pasted product. If the
						// editor scene holds a text node owned by the copied product, a clone of
						// it is pasted too, with its owner switched to the new product.
						var memoText = product.Value<IMultiCulture<string>>(LorsaRa.Products.Helper.MemoProperty);
						if (memoText is not null)
						{
							pastedProduct.SetValueFast(LorsaRa.Products.Helper.MemoProperty, memoText.CloneOrThis());
							var pastedText = projectViewModel.CurrentViewViewModel.Editor.Scene.Children.FirstOrDefault(ch => ch.Value<Product>(CalreLor.Core.Helper.MemoOwnerProperty) == product);
							if (pastedText is not null)
							{
								pastedText = pastedText.CloneOrDefault();
								pastedText.DP.SetValueFast(CalreLor.Core.Helper.MemoOwnerProperty, pastedProduct);
								clonedNodes.Add(pastedText);
							}
						}


						// Copies the copied node's transformation, then shifts the node by the
						// difference between the two geometry bounding-box corners. For example,
						// corners at (100, 50) and (98, 50) give a shift of (2, 0), so the clone
						// lands exactly on the copied node.
						appearanceNode.Transformation = node.Transformation;
						var translation = node.GetBoundingBoxOfGeometryNodes().Position - appearanceNode.GetBoundingBoxOfGeometryNodes().Position;
						appearanceNode.Transform(MatrixD2.Translation(translation));

						clonedNodes.Add(appearanceNode);
					}
				}
				else
				{
					clonedNodes.Add(node.Clone(_nodeCloningContext) as ISceneNode<Vector2>);
				}
			}

			if (clonedNodes.Count > 0)
			{
				// All clones are added to the scene in one call, after the loop has finished.
				sceneNode.Children.Add(clonedNodes);

				if (position)
				{
					// Moves every clone by the same offset so that the drag point of the chosen
					// reference node lands at the cursor. For example, a drag point at (10, 10)
					// and the cursor at (200, 150) give a translation of (190, 140).
					var selectedNode     = SelectCopyPasteDragPointNode(clonedNodes);
					var pastedDragPoint  = MatrixD2.Translation(-projectViewModel.CurrentViewViewModel.SelectDragPoint(selectedNode) + projectViewModel.CurrentViewViewModel.Editor.CursorPositionInWorld);

					for (int i = 0; i < clonedNodes.Count; ++i)
					{
						clonedNodes[i].Transform(pastedDragPoint);
					}

					// Selection handling is switched off while the pasted nodes become the
					// selection. A drag then starts that carries the open transaction. The flag is
					// set back to false below in both branches.
					projectViewModel.CurrentViewViewModel.SkipSelectedNodesChange = true;
					projectViewModel.CurrentViewViewModel.Editor.SceneManager.SelectedNodes.SetFrom(clonedNodes);
					projectViewModel.CurrentViewViewModel.StartDraggingSelectedNodes(false);
					projectViewModel.CurrentViewViewModel.ActionTransaction = transactionRecord;
				}
				else
				{
					transactionRecord.Dispose();
				}

				projectViewModel.CurrentViewViewModel.SkipSelectedNodesChange = false;
			}
			else
			{
				transactionRecord.Dispose();
			}

			// Calculations and component positions are refreshed after any paste that got past the
			// early returns, even one that pasted nothing.
			if (switchgearItem is not null)
			{
				switchgearItem.CalculationsData.Calculate();
				switchgearItem.RecomputeComponentPositions();
			}
		}

		/// <inheritdoc />
		public override void Open(IList<Uri> uris)
		{
			// If the only open document is a new, unchanged project and opening adds exactly one
			// more, the empty placeholder is removed. For example, a start-up project followed by
			// opening one file leaves only that file open.
			var oneEmptyNewNotChangedProjectOpened = this.Model.Count == 1 && this.Model[0].IsNew && !this.Model[0].IsChanged;
			base.Open(uris);
			if (oneEmptyNewNotChangedProjectOpened && this.Model.Count == 2)
			{
				this.Model.RemoveAt(0);
			}
		}

		/// <inheritdoc />
		public override bool Close(IDocument document)
		{
			var result = base.Close(document);
			// Drops the clipboard when it refers to the project of the closed document, so its
			// nodes cannot be pasted afterwards.
			if (this.Clipboard?.Project == document?.Data)
			{
				this.Clipboard = null;
			}

			return result;
		}

		/// <inheritdoc />
		public override IViewModel CreateProjectViewModel(IDocument document)
		{
			var result = new ProjectViewModel(document.Data as Project, this._webshopService);
			// A new project view model gets the same contrast colours as the existing ones.
			EnsureColors(new[] { result });
			return result;
		}

		#endregion


		#region public static methods

		/// <summary>
		/// Selects the node whose drag point is used to position the pasted nodes.
		/// </summary>
		/// <param name="nodes">pasted nodes</param>
		/// <returns>node for the drag point or null if there are no nodes</returns>
		public static ISceneNode<Vector2> SelectCopyPasteDragPointNode(List<ISceneNode<Vector2>> nodes)
		{
			if (nodes.IsNullOrEmpty())
			{
				return null;
			}

			// Page border nodes are preferred. If there are none, nodes without a memo owner are
			// used, that is, anything but pasted memo texts. If there are none of those either,
			// all nodes are used. The candidates are then sorted by position and the first one is
			// returned.
			var candidates = nodes.OfType<PageBorderNode>().OfType<ISceneNode<Vector2>>().ToArray();
			if (candidates.Length == 0)
			{
				candidates = nodes.Where(n => !n.DP.Contains(CalreLor.Core.Helper.MemoOwnerProperty)).ToArray();
			}

			if (candidates.Length == 0)
			{
				candidates = nodes.ToArray();
			}

			Array.Sort(candidates, CalreLor.Core.Helper.SceneNodePositionComparer);
			return candidates[0];
		}

		/// <summary>
		/// Creates a clone of the given node and replaces the appearance of the appearanceNode with the clone.
		/// </summary>
		/// <param name="product">product to which the appearanceNode belongs</param>
		/// <param name="copiedNode">node whose content is cloned</param>
		/// <param name="appearanceNode">node of the product appearance</param>
		private static void CloneNodeAndReplaceAppearance(Product product, ISceneNode<Vector2> copiedNode, ref ISceneNode<Vector2> appearanceNode)
		{
			// Only the first appearance whose scene node is appearanceNode is replaced. If there
			// is no match, appearanceNode and the product are left unchanged.
			for (var i = 0; i < product.Appearances.Count; ++i)
			{
				var originalAppearance = product.Appearances[i] as SceneNodeAppearance<Vector2>;
				if (originalAppearance?.SceneNode == appearanceNode)
				{
					// The clone is tagged with the product and put in the same appearance slot
					// under the original name and tag; the product's position appearance is then
					// updated.
					appearanceNode        = copiedNode.Clone(_nodeCloningContext) as ISceneNode<Vector2>;
					appearanceNode.Tag    = product;
					product.Appearances[i] = new SceneNodeAppearance<Vector2>(appearanceNode, originalAppearance.Name, originalAppearance.Tag);
					CalreLor.Core.Helper.UpdateProductPositionAppearance(product);
					return;
				}
			}
		}

		#endregion

		#region protected methods

		/// <summary>
		/// Initializes commands of this view model.
		/// </summary>
		protected override void InitCommands()
		{
			// Each command is registered by name, with an optional can-execute check and a
			// localized caption. Other code runs these commands by name, such as
			// ExecuteCommand("Settings", ...).
			base.InitCommands();

			// Edit commands
			this.Commands.Add(this.OnUndo, this.OnCanUndo, "Undo", ResourceValue<string>.GetValue("Undo"));
			this.Commands.Add(this.OnRedo, this.OnCanRedo, "Redo", ResourceValue<string>.GetValue("Redo"));
			this.Commands.Add(this.OnCopy, this.OnCanCopy, "ClipboardCopy", ResourceValue<string>.GetValue("Copy"));
			this.Commands.Add(this.OnPaste, this.OnCanPaste, "ClipboardPaste", ResourceValue<string>.GetValue("Paste"));
			this.Commands.Add<object>(this.OnShowDetails, null, "ShowDetails", ResourceValue<string>.GetValue("ShowDetails"));
			this.Commands.Add<object>(this.OnAddToFavorited, this.OnCanAddToFavorited, "AddToFavorited", ResourceValue<string>.GetValue("AddToFavorited"));
			this.Commands.Add<object>(this.OnRemoveFromFavorited, this.OnCanRemoveFromFavorited, "RemoveFromFavorited", ResourceValue<string>.GetValue("RemoveFromFavorited"));

			// File commands
			this.Commands.Add<object>(this.OnPrint, this.OnCanPrint, "Print", ResourceValue<string>.GetValue("ReportPrint_PrintCommand"));
			this.Commands.Add(this.OnPrintLabels, this.OnCanPrintLabels, "PrintLabels", ResourceValue<string>.GetValue("PrintLabels"));
			this.Commands.Add<object>(this.OnPrintCurrentSwitchgearItem, this.OnCanPrintCurrentSwitchgearItem, "PrintCurrentSwitchgearItem", ResourceValue<string>.GetValue("ReportPrint_PrintCommand"));

			// Tools commands
			this.Commands.Add(this.OnAbout, null, "About", ResourceValue<string>.GetValue("CommandHelper_AboutCommand"));
			this.Commands.Add(this.OnOpenTutorialPage, null, "OpenTutorialPage", ResourceValue<string>.GetValue("TutorialVideos"));

			
			this.Commands.Add<object>(this.OnSupport, null, "Support", ResourceValue<string>.GetValue("Support"));
			this.Commands.Add<object>(this.OnSettings, null, "Settings", ResourceValue<string>.GetValue("Group_Settings"));
			this.Commands.Add<object>(this.OnImportFromCSV, null, "ImportFromCSV", ResourceValue<string>.GetValue("ImportFromCSV"));
			this.Commands.Add<object>(this.OnCheckProductsAgainstDB, null, "CheckProductsAgainstDB", ResourceValue<string>.GetValue("CheckProductsAgainstDB"));
			this.Commands.Add(this.OnLogout, null, "Logout", ResourceValue<string>.GetValue("Logout"));
			this.Commands.Add(this.OnChangeLoginData, null, "ChangeLoginData", ResourceValue<string>.GetValue("ChangeLoginData"));

			// Meant to be run when the view has loaded; see OnLoaded, which guards against a
			// second run.
			this.Commands.Add(this.OnLoaded, null, "OnLoaded", null);
			// These two commands are mutually exclusive: each can run only when the part list is
			// in the opposite state.
			this.Commands.Add(() => { this.ShowPartList = true; }, () => !this.ShowPartList, "ShowPartList", ResourceValue<string>.GetValue("ShowPartList"));
			this.Commands.Add(() => { this.ShowPartList = false; }, () => this.ShowPartList, "HidePartList", ResourceValue<string>.GetValue("HidePartList"));
		}

		/// <inheritdoc />
		protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);

			// The global ActionStack follows the current project, so undo and redo act on it. When
			// no project is current, the stack is cleared and the catalogs take focus.
			if (propertyName == nameof(this.CurrentProjectViewModel))
			{
				if (this.CurrentProjectViewModel is not null)
				{
					ActionStack.Current = this.CurrentProjectViewModel?.Model is Project project ? project.ActionStack : null;
				}
				else
				{
					ActionStack.Current = null;
					this.CatalogsContainer.Focus();
				}
			}
		}

		/// <summary>
		/// Saves current project.
		/// </summary>
		protected override void OnSave()
		{
			// Both save commands go through the thumbnail step, which uses the current project of
			// the application-wide ProjectsViewModel.
			var projectsViewModel = AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel;
			this.PrepareThumbnailBitmapAndSave(projectsViewModel, false);
		}

		/// <summary>
		/// Saves current project as.
		/// </summary>
		protected override void OnSaveAs()
		{
			var projectsViewModel = AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel;
			this.PrepareThumbnailBitmapAndSave(projectsViewModel, true);
		}

		/// <summary>
		/// Opens project backup files if they exist
		/// </summary>
		private void OpenProjectsFromBackupFolder()
		{
			try
			{
				// Every file in the backup directory is opened after one warning message. Any
				// failure is logged and startup goes on.
				if (Directory.Exists(DeploymentManager.Instance.BackupDirectory))
				{
					var files = Directory.EnumerateFiles(DeploymentManager.Instance.BackupDirectory)
					                     .ToArray();

					if (files.Length is 0) return;

					LorsaRa.Common.MVVM.Helper.ShowMessageBox(NavigationService.Current, ResourceValue<string>.GetValue("BackupFilesFound"), ApplicationInfo.Instance.Name, BradazaMessageBoxButton.OK, BradazaMessageBoxImage.Warning);

					var uris = files.Select(file => new Uri(file))
					                .ToArray();

					this.Model.Open(true, uris);
				}
			}
			catch (Exception ex)
			{
				ApplicationLog.Instance.AddException(ex);
			}
		}

		/// <summary>
		/// Logout and go back to the login page.
		/// </summary>
		private void OnLogout()
		{
			// Logout goes no further unless every document closes. The order after that matters:
			// user data is cleared, any open settings view is cancelled, the database download is
			// stopped, and the local database is closed before its file is deleted.
			var documents = Model;

			if (documents is null)
				return;

			if (!documents.CloseAll()) return;

			CalreLor.Core.Helper.ClearUserData();

			if (System.Windows.Application.Current is not null)
			{
				if (LorsaRa.UI.WPF.Helper.GetCurrentWindow()?.FindChild<ViewHost>(false)?.ViewModel is ApplicationSettingsViewModel settingsViewModel)
				{
					// close settings view model
					settingsViewModel.ExecuteCommand("Cancel");
				}
			}

			DeploymentManager.Instance.CancelDownloadingDatabaseFile();

			DataSource.Instance.Close();
			DeploymentManager.TryDeleteFile(DataSource.Instance.FileName);

			var currentRegion = new RegionInfo(CultureInfo.CurrentCulture.LCID);

			var regionList = LorsaRa.Common.CultureInfoHelper.UsableCultures.Select(c => new RegionInfo(c.LCID))
			                                                                .ToList();
			// The de-AT region goes at index 1, just after the first usable culture; Insert at
			// index 1 needs that list to have at least one entry.
			regionList.Insert(1, new RegionInfo("de-AT"));

			var services  = AppInitialization<CalreLorInitialization>.Instance.ServiceProvider;
			var dataModel = new WellcomeWizard.Data(services.GetService<ILoginService>(),
			                         services.GetService<IServerConfigurationService>(),
			                         services.GetService<IRegisterUserService>(),
			                         services.GetService<IResetPasswordService>(),
			                         currentRegion, regionList.ToArray());
			// Shows the welcome wizard with the login, server configuration, registration and
			// password-reset services. The database download then starts again and a fresh project
			// is created.
			NavigationService.Current.NavigateTo(dataModel, true);

			DeploymentManager.Instance.DownloadDatabaseFile();

			documents.Create();

			if (documents.Count is 1)
			{
				this.ExecuteCommand("Settings", documents.Current);
			}
		}
		private void OnLoaded()
		{
			// The first call enables auto-loading on the four catalogs, processes the command
			// line, reopens backups, and creates a project only when none is open. Settings open
			// for that project when it is the only document.
			if (!this._loaded)
			{
				this._loaded = true;
				AppInitialization<CalreLorInitialization>.Instance.CatalogsContainer.ProductCatalog.AutoLoadItems          = true;
				AppInitialization<CalreLorInitialization>.Instance.CatalogsContainer.FavoritedProductCatalog.AutoLoadItems = true;
				AppInitialization<CalreLorInitialization>.Instance.CatalogsContainer.UserProductCatalog.AutoLoadItems      = true;
				AppInitialization<CalreLorInitialization>.Instance.CatalogsContainer.ImportedProductCatalog.AutoLoadItems  = true;

				this.ProcessCommandLine();

				// create a new project when the project list is empty
				OpenProjectsFromBackupFolder();
				if (this.Model.Count == 0)
				{
					this.Model.Create();
					if (this.Model.Count == 1)
					{
						this.ExecuteCommand("Settings", this.Model.Current);
					}
				}
			}
		}

		/// <summary>
		/// Navigates to logged in dialog in order to change user name and password
		/// </summary>
		private void OnChangeLoginData()
		{
			var services = AppInitialization<CalreLorInitialization>.Instance.ServiceProvider;
			NavigationService.Current.NavigateTo(new LoginDialogViewModel(services.GetService<ILoginService>(), services.GetService<IServerConfigurationService>()), true);
		}

		private bool OnCanPrint(object parameter)
		{
			// Printing is offered only when the current project has at least one enclosure item.
			if (this.GetCurrentProject() is not Project project)
				return false;

			return project.EnclosureItems.Count > 0;
		}

		private void OnPrint(object parameter)
		{
			if (this.GetCurrentProject() is not Project project)
			{
				return;
			}

			this.DoPrintEnclosures(project, project.EnclosureItems.ToArray());
		}

		private bool OnCanPrintLabels()
		{
			// The null-conditional chain gives null when there is no project, and null > 0 is
			// false.
			return (this.GetCurrentProject() as Project)?.EnclosureItems?.Count > 0;
		}

		/// <summary>
		/// Prints labels.
		/// </summary>
		private void OnPrintLabels()
		{
			if (!this.OnCanPrintLabels())
			{
				return;
			}

			// Labels come from the current enclosure item's flat component list.
			var components = (this.GetCurrentProject() as Project).EnclosureItems.Current.FlatComponentList;

			var positions = new List<string>(components.Count);

			foreach (var component in components)
			{
				if (component.Contains(CalreLor.Core.Helper.PositionProperty))
				{
					// Each label is the position prefix followed by the position. For example,
					// prefix F and position 3 give F3. Components without a position property are
					// skipped, and so are empty results.
					var p = string.Format("{0}{1}", component.GetValue(CalreLor.Core.Helper.PositionPrefixProperty, true), component.GetValue(CalreLor.Core.Helper.PositionProperty, true));
					if (!String.IsNullOrEmpty(p))
					{
						positions.Add(p);
					}
				}
			}

			if (positions.Count == 0)
			{
				LorsaRa.Common.MVVM.Helper.ShowMessageBox(NavigationService.Current, ResourceValue<string>.GetValue("PrintLabels_NoDataForPrint"), ResourceValue<string>.GetValue("PrintLabels"), BradazaMessageBoxButton.OK, BradazaMessageBoxImage.Information);
				return;
			}

			var viewModel = new Report.LabelPrint.LabelPrintViewModel(positions.ToArray());
			NavigationService.Current.NavigateTo(viewModel, true);
		}

		/// <summary>
		/// Prepares a thumbnail bitmap from the front view needed for project switch preview. Assigns the thumbnail to the project and saves it.
		/// </summary>
		/// <param name="projectsViewModel">singleton view model containing all possible project view model which can be opened</param>
		/// <param name="saveAs">whether to save the project using the save as command after the thumbnail is done</param>
		private void PrepareThumbnailBitmapAndSave(LorsaRa.Data.Project.ProjectsViewModel projectsViewModel, bool saveAs)
		{
			// When the front view is drawn by a SharpDXControl, the save is postponed until that
			// control finishes a render. The camera is swapped for a clone zoomed to the whole
			// scene, the 2D overlay and working plane are hidden, and the selection is cleared.
			// BitmapRenderingDone undoes all of this and then saves.
			this._savingProjectViewModel = projectsViewModel.CurrentProjectViewModel as ProjectViewModel;
			var frontEditor            = this._savingProjectViewModel.FrontViewViewModel.Editor;
			var renderWindow           = frontEditor.CurrentRenderWindow;
			var sharpDxControl         = renderWindow?.Host as SharpDXControl;

			this._saveAs = saveAs;

			if (sharpDxControl is not null)
			{
				var boundingBox       = frontEditor.Scene.GlobalBoundingBox;
				var camera            = renderWindow.SceneViewer.Camera.CloneOrDefault();
				camera.Zoom(boundingBox, renderWindow.SceneViewer.Padding, SizeModes3D.All, renderWindow.Host.AspectRatio);
				this._savingCamera = renderWindow.SceneViewer.Camera;
				renderWindow.SceneViewer.Camera = camera;
				this._savingProjectViewModel.FrontViewViewModel.Editor.CurrentRenderWindow.SceneViewer2D.SceneManager.Scene.IsVisible = false;
				this._savingProjectViewModel.FrontViewViewModel.Editor.WorkingPlane.IsVisible         = false;
				this._savingSelectedNodes = this._savingProjectViewModel.FrontViewViewModel.Editor.SceneManager.SelectedNodes.ToArray();
				this._savingProjectViewModel.FrontViewViewModel.Editor.SceneManager.SelectedNodes.Clear();

				sharpDxControl.RenderingDone += this.BitmapRenderingDone;
			}
			else
			{
				// Without a SharpDX host there is no thumbnail, and the project is saved at once.
				if (this._saveAs)
				{
					base.OnSaveAs();
				}
				else
				{
					base.OnSave();
				}
			}
		}
		private bool OnCanPrintCurrentSwitchgearItem(object parameter)
		{
			if (this.GetCurrentProject() is not Project project)
				return false;

			return project.EnclosureItems.Count > 0;
		}

		private void OnPrintCurrentSwitchgearItem(object parameter)
		{
			if (this.GetCurrentProject() is not Project project)
			{
				return;
			}

			// Prints only the current enclosure item, whereas OnPrint passes all of them.
			this.DoPrintEnclosures(project, new[] { project.EnclosureItems.Current });
		}

		private bool OnCanRedo()
		{
			var viewModel = this.CurrentProjectViewModel;
			// Undo and redo are forwarded by command name to the current project view model.
			return viewModel is not null && viewModel.CanExecuteCommand("Redo");
		}

		private void OnRedo()
		{
			this.CurrentProjectViewModel.ExecuteCommand("Redo");
		}

		private bool OnCanUndo()
		{
			var viewModel = this.CurrentProjectViewModel;
			return viewModel is not null && viewModel.CanExecuteCommand("Undo");
		}

		private void OnUndo()
		{
			this.CurrentProjectViewModel.ExecuteCommand("Undo");
		}

		private void OnShowDetails(object parameter)
		{
			// Shows properties for a single product, or for the first product in a collection;
			// anything else is ignored.
			if (parameter is Product)
			{
				NavigationService.Current.NavigateTo(new ShowPropertiesWizard.Data(parameter, true), true);
				return;
			}

			if (parameter is IEnumerable enumerable)
			{
				var product = enumerable.OfType<Product>().FirstOrDefault();
				if (product is not null)
				{
					NavigationService.Current.NavigateTo(new ShowPropertiesWizard.Data(product, true), true);
				}
			}
		}

		private bool OnCanRemoveFromFavorited(object parameter)
		{
			if (parameter is not IEnumerable enumerable) return false;

			// True only when every product in the collection is already a favourite. A collection
			// without products also gives true, since All is true for an empty sequence.
			if (enumerable.OfType<Product>().All(p => p.Value<bool>(CalreLor.Core.Helper.IsFavoritedProperty))) return true;

			return false;
		}

		private void OnRemoveFromFavorited(object parameter)
		{
			if (parameter is not IEnumerable enumerable) return;

			foreach (var product in enumerable.OfType<Product>().ToArray())
			{
				product.SetValue(CalreLor.Core.Helper.IsFavoritedProperty, false);
			}
		}

		private bool OnCanAddToFavorited(object parameter)
		{
			if (parameter is not IEnumerable enumerable) return false;

			// True only when no product in the collection is a favourite, so on execution every
			// flag below changes from false to true.
			if (enumerable.OfType<Product>().All(p => !p.Value<bool>(CalreLor.Core.Helper.IsFavoritedProperty))) return true;

			return false;
		}

		private void OnAddToFavorited(object parameter)
		{
			if (parameter is not IEnumerable enumerable) return;

			foreach (var product in enumerable.OfType<Product>().ToArray())
			{
				// Flips each product's favourite flag.
				if (product.Value<bool>(CalreLor.Core.Helper.IsFavoritedProperty))
				{
					product.SetValue(CalreLor.Core.Helper.IsFavoritedProperty, false);
				}
				else
				{
					product.SetValue(CalreLor.Core.Helper.IsFavoritedProperty, true);
				}
			}
		}

		/// <summary>
		/// Displays about dialog.
		/// </summary>
		private void OnAbout()
		{
			NavigationService.Current.NavigateTo(new AboutWizard.Data(), true);
		}

		/// <summary>
		/// Opens help page.
		/// </summary>
		private void OnOpenTutorialPage()
		{
			try
			{
				// The tutorial link template is formatted with the support e-mail address and
				// opened as a hyperlink; any failure, such as a malformed URI, is only logged.
				var link = string.Format(DeploymentManager.Instance.ServerConfiguration.TutorialVideo, DeploymentManager.Instance.ServerConfiguration.SupportEmail);
				var uri  = new Uri(link);
				var link2 = new HyperlinkEx();
				link2.NavigateUri = uri;
				link2.DoClickEx();
			}
			catch (Exception ex)
			{
				ApplicationLog.Instance.AddException(ex);
			}
		}

		/// <summary>
		/// Opens e-mail with support.
		/// </summary>
		private void OnSupport(object parameter)
		{
			try
			{
				// Builds a mailto link to the configured support address with a fixed subject
				// line.
				var link = string.Format("mailto:{0}?subject=CalreLor", DeploymentManager.Instance.ServerConfiguration.SupportEmail);
				var uri  = new Uri(link);
				var link2 = new HyperlinkEx();
				link2.NavigateUri = uri;
				link2.DoClickEx();
			}
			catch (Exception ex)
			{
				ApplicationLog.Instance.AddException(ex);
			}
		}

		/// <summary>
		/// Opens settings dialog.
		/// </summary>
		private void OnSettings(object parameter)
		{
			// A document parameter opens that project's properties instead of the application
			// settings.
			if (parameter is IDocument)
			{
				var project = (parameter as IDocument).Data as Project;
				NavigationService.Current.NavigateTo(new ShowPropertiesWizard.Data(project, false), true);
				return;
			}

			ApplicationSettingsViewModel settingsViewModel = new ApplicationSettingsViewModel();

			var recentKeyboardShortcuts = ApplicationSettings.Instance.GetValue(CalreLor.Core.Helper.KeyboardShortCutsProperty) as List<KeyboardShortCutItem>;
			var defaultKeyboardShortcuts = CalreLor.Core.Helper.CreateDefaultKeyboardShortCuts();

			// Stores the default shortcuts when none are saved yet; otherwise merges the defaults
			// into the saved list.
			if (recentKeyboardShortcuts is null)
			{
				recentKeyboardShortcuts = defaultKeyboardShortcuts;
				ApplicationSettings.Instance.SetValue(CalreLor.Core.Helper.KeyboardShortCutsProperty, recentKeyboardShortcuts);
			}
			else
			{
				KeyboardShortcutsViewModel.FillShorcutData(recentKeyboardShortcuts, defaultKeyboardShortcuts);
			}

			settingsViewModel.Model = ApplicationSettings.Instance.GetDataForEditor();
			// A string parameter selects the settings group that opens first.
			settingsViewModel.InitialGroup = parameter as string;

			// If the login dialog is shown while settings are open, the editor data is reloaded
			// and the first group is selected, so changes made by logging in appear.
			EventHandler<NavigatedEventArgs> navigatedDelegate = (s, e) =>
			{
				if (e.ViewModel is LoginDialogViewModel)
				{
					settingsViewModel.Model = ApplicationSettings.Instance.GetDataForEditor();
					settingsViewModel.SelectedGroupIndex = 0;
				}
			};
			NavigationService.Current.Navigated += navigatedDelegate;


			var navigated = NavigationService.Current.NavigateTo(settingsViewModel, true);
			// Only a true result applies the new settings to every open project; the Navigated
			// handler is removed in either case.
			if (navigated == true)
			{
				foreach (var document in AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel.Model)
				{
					if (document.Data is Project project)
					{
						project.SetupFromSettings();
					}
				}
			}

			NavigationService.Current.Navigated -= navigatedDelegate;
		}

		/// <summary>
		/// Imports products from csv.
		/// </summary>
		private void OnImportFromCSV(object parameter)
		{
			var project = this.GetCurrentProject() as Project;
			if (project is null)
			{
				return;
			}

			var files = NavigationService.Current.ShowOpenDialog(new OpenDialogData(ResourceValue<string>.GetValue("ImportFromCSV"), "CSV (*.csv) | *.csv"));
			// The import runs only when exactly one file is chosen.
			if (files is null || files.Length != 1)
			{
				return;
			}

			var notLoadedProducts = new List<Tuple<string, string>>();

			try
			{
				var data = File.ReadAllLines(files[0], Encoding.Default);
				if (data.IsNullOrEmpty())
				{
					return;
				}

				var line  = new List<string>();
				var value = (StringBuilder)null;

				foreach (var textLine in data)
				{
					line.Clear();
					// Each line needs a catalog number and an integer count. A third field is the
					// description. With more than three fields, the fourth is the bundle quantity
					// and the last is the description. For example, the fields A1, 2, red, 10,
					// note give two copies of A1 with memo "note" and bundle quantity 10.
					CsvDataSource.SplitLine(textLine, line, ref value);
					if (line.Count < 2)
					{
						continue;
					}

					var catalogNumber = line[0];
					if (string.IsNullOrEmpty(catalogNumber))
					{
						continue;
					}

					if (!Int32.TryParse(line[1], out var count))
					{
						continue;
					}

					string description    = null;
					var    bundleQuantity = string.Empty;
					if (line.Count == 3)
					{
						description = line.Last();
					}
					else if (line.Count > 3)
					{
						bundleQuantity = line[3];
						description    = line.Last();
					}

					var prototype = DataSource.Instance.FindProduct(catalogNumber);
					if (prototype.IsNull())
					{
						// Unknown catalog numbers are collected with their bundle quantity and
						// reported together at the end.
						notLoadedProducts.Add(Tuple.Create(catalogNumber, bundleQuantity));
						continue;
					}

					// Each copy is a separate clone of the database product; a count of zero or
					// less adds nothing.
					for (int i = 0; i < count; ++i)
					{
						var product = prototype.CloneOrDefault();
						if (description is not null)
						{
							product.SetValue<IMultiCulture<string>>(LorsaRa.Products.Helper.MemoProperty, new MultiCulture<string>(description));
						}

						project.AddProduct(product);
					}
				}
			}
			catch (Exception ex)
			{
				// A failure stops reading. Products already added stay in the project, and the
				// recalculation below still runs.
				ApplicationLog.Instance.AddException(ex);
				NavigationService.Current.ShowErrorMessageBox(ResourceValue<string>.GetValue("CSVImportFailed"));
			}

			foreach (var enclosureItem in project.EnclosureItems)
			{
				enclosureItem.CalculationsData.Calculate();
			}

			if (notLoadedProducts.Count > 0)
			{
				string message = ResourceValue<string>.GetValue("FailedToLoadTheseProducts");
				message += "\n";
				message += notLoadedProducts.ToText(i => i.Item1 + " - " + i.Item2, "\n");

				LorsaRa.Common.MVVM.Helper.ShowMessageBox(NavigationService.Current, message, ApplicationInfo.Instance.Name, BradazaMessageBoxButton.OK, BradazaMessageBoxImage.Information);
			}
		}
		/// <summary>
		/// Checks products against database.
		/// </summary>
		private void OnCheckProductsAgainstDB(object parameter)
		{
			var viewModel = this.CurrentProjectViewModel;
			if (viewModel.IsNull())
			{
				return;
			}

			viewModel.ExecuteCommand("CheckProductsAgainstDB");
		}

		/// <summary>
		/// Adds the products selected in the catalogs to the current project.
		/// </summary>
		private void OnCatalogsContainerSelectionConfirmed(object sender, EventArgs e)
		{
			// Products are added to the current project. The current enclosure item then has its
			// component positions recomputed and its calculations run. A warning follows if the
			// new products exceed the item's minimum ambient temperature limit.
			var products = this.CatalogsContainer.SelectedItems;
			if (products.IsNullOrEmpty())
			{
				return;
			}

			var project = this.GetCurrentProject() as Project;
			if (project is null)
			{
				return;
			}

			project.AddProducts(products);

			var switchgearItem = project.EnclosureItems.Current;
			if (switchgearItem is not null)
			{
				switchgearItem.RecomputeComponentPositions();
				switchgearItem.CalculationsData.Calculate();

				if (AddHeatingPopupViewModel.IsMinAllowedAmbientTemperatureLimitExceeded(switchgearItem, products))
				{
					LorsaRa.Common.MVVM.Helper.ShowMessageBox(NavigationService.Current, ResourceValue<string>.GetValue("MinAmbientTemperatureIsLowerThanAllowed2"), ApplicationInfo.Instance.Name, BradazaMessageBoxButton.OK, BradazaMessageBoxImage.Warning);
				}
			}
		}

		private void DoPrintEnclosures(Project project, SwitchgearItem[] printedSwitchgearItems)
		{
			// Which enclosure items the report contains is passed through the project's report
			// settings, set before the report is created.
			project.ReportSettings.PrintedSwitchgearItems = printedSwitchgearItems;

			var documentFactory = (AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel.Model).Factories.OfType<Documents.DocumentFactory>().FirstOrDefault();
			if (documentFactory is null)
			{
				return;
			}

			// The report is built by the first DocumentFactory of that type for the current
			// document, and is shown without blocking.
			var report = documentFactory.CreateReport(this.Model.Current);
			if (report is null)
			{
				return;
			}

			var projectsViewModel = AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel;
			this._reportViewer ??= new ReportViewer();
			Report.ReportViewViewModel reportViewModel = new Report.ReportViewViewModel(this._reportViewer);
			reportViewModel.ReportViewer.Report = report;
			reportViewModel.AutoRefresh         = true;
			reportViewModel.ReportSettings      = report.ReportSettings;
			reportViewModel.JobDescription      = projectsViewModel.GetFileName(projectsViewModel.Model.Current);

			NavigationService.Current.NavigateTo(reportViewModel, false);
		}

		private void OnBackupTimerTick(object sender, EventArgs e)
		{
			// Each changed project is written to the backup directory under a name stored on the
			// project. A name is created once: random file names with the .talratix extension are
			// tried until one does not exist, and later passes overwrite the same file. A failure
			// for one project is logged and the others are still backed up.
			if (this.Model is null) return;

			DeploymentManager.Instance.PrepareBackupDirectory();
			var directory = DeploymentManager.Instance.BackupDirectory;

			foreach (var document in this.Model)
			{
				if (document.IsChanged)
				{
					var doc = document.Data as Project;

					try
					{
						var name = doc.Value<string>(CalreLor.Core.Helper.BackupFileNameProperty);
						if (string.IsNullOrEmpty(name))
						{
							do
							{
								name = Path.GetRandomFileName();
								name = Path.ChangeExtension(name, ".talratix");
							} while (File.Exists(Path.Combine(directory, name)));

							doc.SetValueFast(CalreLor.Core.Helper.BackupFileNameProperty, name);
						}

						document.Factory.Backup(document, new Uri(Path.Combine(directory, name)));
					}
					catch (Exception ex)
					{
						ApplicationLog.Instance.AddException(ex);
					}
				}
			}
		}

		private void OnSaveReminderTimerTick(object sender, EventArgs e)
		{
			if (this.Model is null)
			{
				return;
			}

			var current = this.Model.Current;
			// Asks only for a current project that has changes and was saved before; new projects
			// are left to the backup timer.
			if (current is null || !current.IsChanged || current.IsNew)
			{
				return;
			}

			if (LorsaRa.Common.MVVM.Helper.ShowMessageBox(NavigationService.Current, ResourceValue<string>.GetValue("ProjectNotSavedForWhile"), ApplicationInfo.Instance.Name, BradazaMessageBoxButton.YesNo, BradazaMessageBoxImage.Question) == BradazaMessageBoxResult.Yes)
			{
				this.Model.SaveCurrent();
			}
		}

		private void SetupSaveReminderTimer()
		{
			if (this._saveReminderTimer is null)
			{
				return;
			}

			// Stopping first restarts the count from zero whenever the settings change. A delay of
			// 15 gives a reminder every 15 minutes; zero or less leaves the timer stopped.
			this._saveReminderTimer.Stop();

			var saveReminderDelay = ApplicationSettings.Instance.GetValue<int>(CalreLor.Core.Helper.SaveReminderDelayProperty);
			if (saveReminderDelay > 0)
			{
				this._saveReminderTimer.Interval = new TimeSpan(0, 0, saveReminderDelay, 0, 0);
				this._saveReminderTimer.Start();
			}
		}

		/// <summary>
		/// Handles changed settings.
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event args</param>
		private void OnApplicationSettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			// Any setting change, whatever the property, restarts the reminder timer and recolours
			// every open project.
			this.SetupSaveReminderTimer();

			EnsureColors(this.DocumentViewModels.OfType<ProjectViewModel>().ToArray());
		}

		/// <summary>
		/// Replaces default materials with bitmap materials if their color is similar to enclosure background color or makes them red if their color is similar to enclosure contrast color.
		/// Colors of objects are replaced with black if they are similar to enclosure background color or red if they are similar to enclosure contrast color.
		/// </summary>
		/// <param name="projectViewModels">project view models</param>
		private static void EnsureColors(ProjectViewModel[] projectViewModels)
		{
			// Each background colour is converted to HSL for similarity tests. Its contrast colour
			// becomes the default colour for the project, its curve materials and every recoloured
			// node.
			var frontViewBackgroundScRGB     = ApplicationSettings.Instance.GetValue<IColor>(CalreLor.Core.Helper.ModelBackgroundColorProperty).ToScRGB();
			var schemeBackgroundScRGB        = ApplicationSettings.Instance.GetValue<IColor>(CalreLor.Core.Helper.SchemeBackgroundColorProperty).ToScRGB();
			var frontViewBackgroundHsl       = new ColorHSL(frontViewBackgroundScRGB);
			var schemeBackgroundHsl          = new ColorHSL(schemeBackgroundScRGB);
			var frontViewContrastColor       = frontViewBackgroundScRGB.GetContrastColor();
			var schemeViewContrastColor      = schemeBackgroundScRGB.GetContrastColor();
			var frontViewContrastColorSrgb   = frontViewContrastColor.ColorSRGB;
			var schemeViewContrastColorSrgb  = schemeViewContrastColor.ColorSRGB;

			foreach (var projectViewModel in projectViewModels)
			{
				projectViewModel.Model.DefaultFrontViewColor = frontViewContrastColorSrgb;
				projectViewModel.Model.DefaultSchemeColor = schemeViewContrastColorSrgb;
				projectViewModel.FrontViewViewModel.CurveMaterialViewModel.DefaultColor = frontViewContrastColorSrgb;
				projectViewModel.OnePoleSchemeViewModel.CurveMaterialViewModel.DefaultColor  = schemeViewContrastColorSrgb;
				projectViewModel.ThreePoleSchemeViewModel.CurveMaterialViewModel.DefaultColor = schemeViewContrastColorSrgb;
				EnsureColors(projectViewModel, frontViewBackgroundHsl, schemeBackgroundHsl, frontViewContrastColorSrgb, schemeViewContrastColorSrgb);
			}
		}

		/// <summary>
		/// Replaces default materials with bitmap materials if their color is similar to enclosure background color or makes them red if their color is similar to enclosure contrast color.
		/// Colors of objects are replaced with black if they are similar to enclosure background color or red if they are similar to enclosure contrast color.
		/// </summary>
		/// <param name="projectViewModel">project view model</param>
		/// <param name="frontViewBackground">front view background color</param>
		/// <param name="schemeBackground">scheme view background color</param>
		/// <param name="frontViewContrastColor">front view contrast color</param>
		/// <param name="schemeViewContrastColor">scheme view contrast color</param>
		private static void EnsureColors(ProjectViewModel projectViewModel, ColorHSL frontViewBackground, ColorHSL schemeBackground, ColorSRGB frontViewContrastColor, ColorSRGB schemeViewContrastColor)
		{
			// All recolouring runs inside one ColorsChange transaction. For each of the three
			// views, the default materials are changed and the view is rebuilt if needed. Geometry
			// and text that look too close to the background are then given the contrast colour,
			// and the shared node lists are cleared after each pass.
			using (projectViewModel.Model.ActionStack.BeginTransaction(ResourceValue<string>.GetValue("ColorsChange")))
			{
				if (ProjectViewViewModel.ChangeDefaultMaterialsIfColorsAreSimilar(projectViewModel.FrontViewViewModel.Editor.SceneViewMode, frontViewBackground, frontViewContrastColor))
				{
					projectViewModel.FrontViewViewModel.Editor.CurrentRenderWindow?.SceneViewer?.ForceCompleteViewRecreation();
				}

				if (ProjectViewViewModel.ChangeDefaultMaterialsIfColorsAreSimilar(projectViewModel.ThreePoleSchemeViewModel.Editor.SceneViewMode, schemeBackground, schemeViewContrastColor))
				{
					projectViewModel.ThreePoleSchemeViewModel.Editor.CurrentRenderWindow?.SceneViewer?.ForceCompleteViewRecreation();
				}

				if (ProjectViewViewModel.ChangeDefaultMaterialsIfColorsAreSimilar(projectViewModel.OnePoleSchemeViewModel.Editor.SceneViewMode, schemeBackground, schemeViewContrastColor))
				{
					projectViewModel.OnePoleSchemeViewModel.Editor.CurrentRenderWindow?.SceneViewer?.ForceCompleteViewRecreation();
				}

				var geometryNodes = new List<IGeometryNode<Vector2>>();
				ProjectViewViewModel.AddGeometryNodesWithSimilarColor(projectViewModel.FrontViewViewModel.Editor.SceneManager.Scene, geometryNodes, frontViewBackground);
				ProjectViewViewModel.ChangeWireColor(geometryNodes, frontViewContrastColor);
				geometryNodes.Clear();

				var textNodes = new List<TextNode<Vector2>>();
				ProjectViewViewModel.AddTextNodesWithSimilarColor(projectViewModel.FrontViewViewModel.Editor.Scene, textNodes, frontViewBackground);
				ProjectViewViewModel.ChangeTextColor(textNodes, frontViewContrastColor);
				textNodes.Clear();

				ProjectViewViewModel.AddGeometryNodesWithSimilarColor(projectViewModel.ThreePoleSchemeViewModel.Editor.SceneManager.Scene, geometryNodes, schemeBackground);
				ProjectViewViewModel.ChangeWireColor(geometryNodes, schemeViewContrastColor);
				geometryNodes.Clear();

				ProjectViewViewModel.AddTextNodesWithSimilarColor(projectViewModel.ThreePoleSchemeViewModel.Editor.Scene, textNodes, schemeBackground);
				ProjectViewViewModel.ChangeTextColor(textNodes, schemeViewContrastColor);
				textNodes.Clear();

				ProjectViewViewModel.AddGeometryNodesWithSimilarColor(projectViewModel.OnePoleSchemeViewModel.Editor.SceneManager.Scene, geometryNodes, schemeBackground);
				ProjectViewViewModel.ChangeWireColor(geometryNodes, schemeViewContrastColor);
				geometryNodes.Clear();

				ProjectViewViewModel.AddTextNodesWithSimilarColor(projectViewModel.OnePoleSchemeViewModel.Editor.Scene, textNodes, schemeBackground);
				ProjectViewViewModel.ChangeTextColor(textNodes, schemeViewContrastColor);
				textNodes.Clear();
				
								
				// Change page border name color
				foreach (var schemeBorder in projectViewModel.ThreePoleSchemeViewModel.Editor.Scene.ThisAndAllChildren().OfType<PageBorderNode>())
				{
					if (ProjectViewViewModel.AreSimilar(schemeBackground, schemeBorder.TextColor))
					{
						schemeBorder.TextColor = schemeViewContrastColor;
					}
				}
				
				foreach (var onepolebackgroundborder in projectViewModel.OnePoleSchemeViewModel.Editor.Scene.ThisAndAllChildren().OfType<PageBorderNode>())
				{
					if (ProjectViewViewModel.AreSimilar(schemeBackground, onepolebackgroundborder.TextColor))
					{
						onepolebackgroundborder.TextColor = schemeViewContrastColor;
					}
				}

				// Appearance nodes not placed in any scene, from the cabinet content and the
				// cabinet itself, are recoloured too, so they match when they are later placed.
				foreach (var switchgearItem in projectViewModel.Model.EnclosureItems)
				{
					var products = switchgearItem.Cabinet.AllContent(1.0).Select(i => i.Item).Concat(new[] { switchgearItem.Cabinet }).ToList();

					foreach (var unusedFrontViewNode in ComponentItem.GetUnusedAppearanceNodes(products, ProjectView.Model, false))
					{
						ProjectViewViewModel.AddGeometryNodesWithSimilarColor(unusedFrontViewNode, geometryNodes, frontViewBackground);
						ProjectViewViewModel.ChangeWireColor(geometryNodes, frontViewContrastColor);
						geometryNodes.Clear();

						ProjectViewViewModel.AddTextNodesWithSimilarColor(unusedFrontViewNode, textNodes, frontViewBackground);
						ProjectViewViewModel.ChangeTextColor(textNodes, frontViewContrastColor);
						textNodes.Clear();
					}

					foreach (var unusedThreepoleNode in ComponentItem.GetUnusedAppearanceNodes(products, ProjectView.ThreePoleScheme, false))
					{
						ProjectViewViewModel.AddGeometryNodesWithSimilarColor(unusedThreepoleNode, geometryNodes, schemeBackground);
						ProjectViewViewModel.ChangeWireColor(geometryNodes, schemeViewContrastColor);
						geometryNodes.Clear();

						ProjectViewViewModel.AddTextNodesWithSimilarColor(unusedThreepoleNode, textNodes, schemeBackground);
						ProjectViewViewModel.ChangeTextColor(textNodes, schemeViewContrastColor);
						textNodes.Clear();
					}

					foreach (var unusedSchemeNode in ComponentItem.GetUnusedAppearanceNodes(products, ProjectView.Scheme, false))
					{
						ProjectViewViewModel.AddGeometryNodesWithSimilarColor(unusedSchemeNode, geometryNodes, schemeBackground);
						ProjectViewViewModel.ChangeWireColor(geometryNodes, schemeViewContrastColor);
						geometryNodes.Clear();

						ProjectViewViewModel.AddTextNodesWithSimilarColor(unusedSchemeNode, textNodes, schemeBackground);
						ProjectViewViewModel.ChangeTextColor(textNodes, schemeViewContrastColor);
						textNodes.Clear();
					}
				}
			}
		}



		/// <summary>
		/// Restores the front view after rendering, stores the rendered image as project thumbnail and saves the project.
		/// </summary>
		/// <param name="sender">SharpDxControlBase</param>
		/// <param name="e">event args</param>
		private void BitmapRenderingDone(object sender, EventArgs e)
		{
			var control = sender as SharpDXControl;

			// Unsubscribing first makes this a one-time handler for each save.
			control.RenderingDone -= this.BitmapRenderingDone;
			control.CanBeAsync    =  true;

			// Restores the overlay, working plane, camera and selection before anything that can
			// fail, so the view is restored even if the image capture throws.
			this._savingProjectViewModel.FrontViewViewModel.Editor.CurrentRenderWindow.SceneViewer2D.SceneManager.Scene.IsVisible = true;
			this._savingProjectViewModel.FrontViewViewModel.Editor.WorkingPlane.IsVisible         = true;
			this._savingProjectViewModel.FrontViewViewModel.Editor.CurrentRenderWindow.SceneViewer.Camera = this._savingCamera;
			this._savingProjectViewModel.FrontViewViewModel.Editor.SceneManager.SelectedNodes.Add(this._savingSelectedNodes);

			try
			{
				// The rendered surface is encoded as PNG. It is copied into a MemoryStream that is
				// left open, because a GDI+ Bitmap needs its source stream for as long as the
				// bitmap lives; the SharpDX stream can then be disposed.
				var stream = SharpDX.Direct3D9.Surface.ToStream(control.RenderSurface, SharpDX.Direct3D9.ImageFileFormat.Png);

				if (stream is not null)
				{
					var memoryStream = new MemoryStream();
					stream.CopyTo(memoryStream);
					memoryStream.Seek(0, SeekOrigin.Begin);
					this._savingProjectViewModel.Model.Thumbnail = new Bitmap(memoryStream);
					stream.Dispose();
				}
			}
			catch (Exception ex)
			{
				ApplicationLog.Instance.AddException(ex);
			}

			this._savingProjectViewModel = null;
			this._savingCamera = null;

			// The save runs even when the thumbnail failed, and the failure is only logged.
			if (this._saveAs)
			{
				base.OnSaveAs();
			}
			else
			{
				base.OnSave();
			}
		}

		#region private async methods

		/// <summary>
		/// Asynchronously loads one pole scheme symbols.
		/// </summary>
		private async void LoadOnePoleSchemeSymbolsAsync()
		{
			// The list is assigned before the await, so the getter sees it at once and does not
			// start a second load.
			this._onePoleSchemeSymbols = new NotifyChangeList<ISceneNode<Vector2>>(false);
			var nodes = await LoadOnepoleSchemeSymbolsAsync();
			// Notifications are held back while items are added, and one reset is raised
			// afterwards. The list gets the DXF symbols followed by the general symbols.
			using (this._onePoleSchemeSymbols.SuppressChangeNotifications())
			{
				this._onePoleSchemeSymbols.AddRange(nodes);
				this._onePoleSchemeSymbols.AddRange(CustomProductWizard.Data.LoadGeneralSymbols());
			}

			this._onePoleSchemeSymbols.OnItemsReset();
		}

		/// <summary>
		/// Asynchronously loads three pole scheme symbols.
		/// </summary>
		private async void LoadThreePoleSchemeSymbolsAsync()
		{
			this._threePoleSchemeSymbols = new NotifyChangeList<ISceneNode<Vector2>>(false);
			var nodes = await LoadThreepoleSchemeSymbolsAsync();
			using (this._threePoleSchemeSymbols.SuppressChangeNotifications())
			{
				this._threePoleSchemeSymbols.AddRange(nodes);
			}

			this._threePoleSchemeSymbols.OnItemsReset();
		}

		/// <summary>
		/// Loads one pole scheme symbols and adds it to "General elements".
		/// </summary>
		/// <returns>general elements</returns>
		private static Task<GroupNode<Vector2>[]> LoadOnepoleSchemeSymbolsAsync()
		{
			return Task.Run(() =>
			{
				try
				{
					// Parses the DXF file from the application's Data folder in white and takes
					// the group nodes under each parsed node. These are sorted by name and their
					// transformations are cleared. Any error is logged and gives an empty array.
					var result = CalreLor.Core.Helper.ParseDxfFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data\\GeneralSymbols\\OnePoleSymbols.dxf"), Colors.White).SelectMany(s => s.Children.OfType<GroupNode<Vector2>>())
					                   .ToList();

					result.Sort((a, b) => a.Name.CompareTo(b.Name));
					foreach (var node in result)
					{
						node.Transformation = null;
					}

					return result.ToArray();
				}
				catch (Exception ex)
				{
					ApplicationLog.Instance.AddException(ex);
					return new GroupNode<Vector2>[0];
				}
			});
		}

		/// <summary>
		/// Loads three pole scheme symbols and adds it to "General elements".
		/// </summary>
		/// <returns>general elements</returns>
		private static Task<GroupNode<Vector2>[]> LoadThreepoleSchemeSymbolsAsync()
		{
			return Task.Run(() =>
			{
				try
				{
					// Same steps as the one pole loader, using the three pole symbol file.
					var result = CalreLor.Core.Helper.ParseDxfFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data\\GeneralSymbols\\ThreePoleSymbols.dxf"), Colors.White).SelectMany(s => s.Children.OfType<GroupNode<Vector2>>())
					                   .ToList();

					result.Sort((a, b) => a.Name.CompareTo(b.Name));
					foreach (var node in result)
					{
						node.Transformation = null;
					}

					return result.ToArray();
				}
				catch (Exception ex)
				{
					ApplicationLog.Instance.AddException(ex);
					return new GroupNode<Vector2>[0];
				}
			});
		}

		#endregion


		#endregion
	}
}
