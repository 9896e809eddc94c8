/*
 * Drives a window that lists a project view's stored macros and lets the user insert, remove or
 * record one. Macros are loaded and saved through IMacrosService, with IsLoading set around the
 * calls. Inserting copies the selected macro's children into the projects clipboard and pastes
 * them. Recording installs a MacroContentSelector as the editor's active factory. When modelling
 * finishes, a non-empty selection can be named, cloned into a macro and saved. Finishing or
 * disabling the selector both tear it down.
 */
using CalreLor.Core.Project;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.UI.WPF;
using LorsaRa.Products;

namespace CalreLor.Core.Macros
{
	public class MacrosViewModel : WindowViewModelBase<ISceneNode<Vector2>>
	{
		private ProjectViewViewModel _projectViewViewModel;
		private bool _isLoading;
		private ISceneNode<Vector2>[] _macros;
		private IMacrosService _macrosService;

		public MacrosViewModel(IMacrosService macrosService, ProjectViewViewModel projectViewViewModel)
		{
			WindowTitle = ResourceValue<String>.GetValue("AddMacro");
			_macrosService = macrosService;
			_projectViewViewModel = projectViewViewModel;

			_macros = Array.Empty<ISceneNode<Vector2>>();

			// Commands are re-evaluated on these notifications; the Macros setter reports its
			// change as "AddMacro", so that name is listed here.
			RefreshCommandsOnPropertyChange(nameof(Model));
			RefreshCommandsOnPropertyChange("AddMacro");
			RefreshCommandsOnPropertyChange(nameof(IsLoading));
		}

		public bool IsLoading
		{
			get { return _isLoading; }
			set { SetValue(nameof(IsLoading), _isLoading != value, value, ref _isLoading, true); }
		}

		public bool CreateNewMacro { get; set; }

		public ISceneNode<Vector2>[] Macros
		{
			get { return _macros; }
			set 
			{
				// A null list from the service becomes an empty array, so the command handlers can
				// enumerate it without checks.
				if (value == null)
					value = Array.Empty<ISceneNode<Vector2>>();

				// Change detection compares array references, so every newly loaded array counts
				// as a change.
				SetValue("AddMacro", _macros != value, value, ref _macros, true); 
			}
		}

		public async Task Init()
		{
			IsLoading = true;
			Macros = await _macrosService.LoadMacros(_projectViewViewModel.ProjectView);
			IsLoading = false;
		}

		protected override void InitCommands()
		{
			// Add and AddWithDelay share OnCanAdd and need a selected Model; Create is always
			// enabled.
			Commands.AddAddCommand(OnAdd, OnCanAdd);
			Commands.Add(OnRemove, OnCanRemove, "Remove", ResourceValue<string>.GetValue("Remove"));
			Commands.Add(OnCancel, null, "Cancel", ResourceValue<string>.GetValue("Close"));
			Commands.Add(OnAddWithDelay, OnCanAdd, "AddWithDelay", ResourceValue<string>.GetValue("Add"));
			Commands.Add(OnCreate, OnCanCreate, "Create", ResourceValue<string>.GetValue("CreateMacro"));			
		}

		/// <summary>
		/// Saves the list filtered by Except against Model, then reloads it so Macros matches what
		/// was stored, and clears the selection.
		/// </summary>
		private async Task OnRemove()
		{
			if (Model == null || Macros.IsNullOrEmpty())
				return;

			IsLoading = true;
			await _macrosService.SaveMacros(Macros.Except(Model).ToArray(), _projectViewViewModel.ProjectView);
			Macros = await _macrosService.LoadMacros(_projectViewViewModel.ProjectView);
			Model = null;
			IsLoading = false;
		}

		private bool OnCanRemove()
		{
			return Model != null;
		}

		private void OnCancel()
		{
			NavigateBack(false);
		}

		private bool OnCanAdd()
		{
			return Model != null;
		}

		/// <summary>
		/// Fills the clipboard with copies of the selected macro's children and Vector2.NaN as
		/// position, closes this window with a true result, then pastes; OnPaste relies on the
		/// clipboard already being set.
		/// </summary>
		private void OnAdd()
		{
			if (Model == null)
			{
				return;
			}

			ProjectsViewModel projectsViewModel = 
				CalreLorInitialization.Instance.ProjectsViewModel as ProjectsViewModel;

			projectsViewModel.Clipboard = new ProjectsViewModel.ClipboardData(Model.Children.ToArray(),
				_projectViewViewModel.ProjectView, _projectViewViewModel.Model,
				Vector2.NaN);

			NavigateBack(true);

			projectsViewModel.OnPaste();
		}

		/// <summary>
		/// Polls the left mouse button ten times and waits 50 ms only on polls where it is down, so
		/// the insert is delayed by at most 500 ms.
		/// </summary>
		private async void OnAddWithDelay()
		{
			for (int i = 0; i < 10; i++)
			{
				bool pressed = NavigationService.Current.IsMouseLeftButtonDown();

				if (pressed)
				{
					await Task.Delay(50);
				}

			}

			OnAdd();
		}

		private bool OnCanCreate()
		{
			return true;
		}

		private void OnCreate()
		{
			OnCreateMacro();
			NavigateBack(true);
		}

		private void OnCreateMacro()
		{  
			MacroContentSelector macroRecorder = new MacroContentSelector();
			macroRecorder.Subscribe(_projectViewViewModel.Editor as ISceneViewerHost<Vector2>);
			macroRecorder.IsEnabled = true;
			macroRecorder.ModellingFinished += OnMacroRecorderModellingFinished;
			macroRecorder.PropertyChanged += OnContentSelectorPropertyChanged;
			_projectViewViewModel.ActiveFactory = macroRecorder;
		}

		/// <summary>
		/// Disabling the selector from outside ends recording without saving.
		/// </summary>
		private void OnContentSelectorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			MacroContentSelector contentSelector = sender as MacroContentSelector;

			if (e.PropertyName == "IsEnabled" &&
				!contentSelector.IsEnabled)
			{
				StopMacroRecorder(contentSelector);
			}
		}

		/// <summary>
		/// Saves only when the selection is non-empty and the name dialog is confirmed; the
		/// selector is stopped in every case.
		/// </summary>
		private async void OnMacroRecorderModellingFinished(object sender, EventArgs e)
		{
			MacroContentSelector macroRecorder = sender as MacroContentSelector;
			var selectedNodes = ((SceneViewerHost<Vector2>)_projectViewViewModel.Editor).SceneManager.SelectedNodes.ToArray();
			if (selectedNodes.Length > 0)
			{
				NameInputViewModel nameInputViewModel = new NameInputViewModel(ResourceValue<string>.GetValue("CreateMacro"), false);

				if (NavigationService.Current.NavigateTo(nameInputViewModel, false).GetValueOrDefault())
				{
					var macro = PrepareMacro(selectedNodes, nameInputViewModel.GroupName);
					await _macrosService.SaveMacros(Macros.Concat(new ISceneNode<Vector2>[] { macro }).ToArray(), _projectViewViewModel.ProjectView);
				}
			}

			StopMacroRecorder(macroRecorder);
		}

		/// <summary>
		/// Wraps clones of the selected nodes in a new named node. A node tagged with a Product
		/// gets a product copy whose matching appearance points at the clone; the dictionary gives
		/// nodes sharing a product one shared copy. Example: X and Y tagged with P at appearance
		/// indexes 0 and 2 yield one copy P' with appearances 0 and 2 set to X' and Y', both tagged
		/// P'.
		/// </summary>
		private static SceneNode<Vector2> PrepareMacro(ISceneNode<Vector2>[] selectedNodes, string name)
		{
			SceneNodeCloningContext context = new SceneNodeCloningContext(true, true, 0);
			List<ISceneNode<Vector2>> clippedSelectedNodes = new(); 
			Dictionary<Product, Product> productDictionary = new ();

			foreach (var selectedNode in selectedNodes)
			{
				var clipNode = selectedNode.CloneOrDefault();
				var product = selectedNode.Tag as Product;

				if (product != null)
				{
					if (!productDictionary.ContainsKey(product))
					{
						productDictionary[product] = product.CloneOrDefault();
					}

					// Locates the slot of the original product that shows this node, so the same
					// slot is redirected in the copy, keeping its name and tag.
					int appearanceIndex = product.Appearances.IndexOf(a => (a as SceneNodeAppearance<Vector2>)?.SceneNode == selectedNode, true);

					var old = product.Appearances[appearanceIndex] as SceneNodeAppearance<Vector2>;
					productDictionary[product].Appearances[appearanceIndex] = new SceneNodeAppearance<Vector2>(clipNode, old.Name, old.Tag);
					
					clipNode.Tag = productDictionary[product];
				}

				clippedSelectedNodes.Add(clipNode);
			}

			SceneNode<Vector2> macro = new SceneNode<Vector2>(clippedSelectedNodes);
			macro.Name = name;
			return macro;
		}

		/// <summary>
		/// Unhooks the selector; only while it is still the active factory is that cleared and the
		/// "AddMacro" command run, so a newer factory is left in place.
		/// </summary>
		private void StopMacroRecorder(MacroContentSelector macroRecorder)
		{
			macroRecorder.UnSubscribe(_projectViewViewModel.Editor as ISceneViewerHost<Vector2>);
			macroRecorder.ModellingFinished -= OnMacroRecorderModellingFinished;
			macroRecorder.PropertyChanged -= OnContentSelectorPropertyChanged;

			if (_projectViewViewModel?.ActiveFactory == macroRecorder)
			{
				_projectViewViewModel.ActiveFactory = null;
				_projectViewViewModel.ExecuteCommand("AddMacro", null);
			}
		}
	}
}
