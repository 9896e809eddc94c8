/*
 * Edits the children of one or more group nodes in a separate scene with its own undo history,
 * then writes the result back to every edited node on save. Setting EditedNodes clones the first
 * node's children into a new scene and hooks that scene's property changes into the local
 * ActionStack. The project's own action stack stays suppressed from construction until save or
 * Clear. Saving puts fresh clones into each edited node inside one project transaction and
 * refreshes the appearances of any Product tags, while cancel just navigates back.
 */
using LorsaRa.Common;
using LorsaRa.Common.Actions;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Documents;
using LorsaRa.Common.MVVM;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using LorsaRa.UI.WPF;
using System;
using System.ComponentModel;
using System.Linq;

namespace CalreLor.Core.Project
{
	public class FrontViewBlockEditorViewModel : FrontViewViewModel
	{
		private IDisposable _actionStackDisposable;
		private GroupNode<LorsaRa.Math.LinearAlgebra.Vector2>[] _editedNodes;

		public FrontViewBlockEditorViewModel(ProjectViewModel projectViewModel) :
			base(projectViewModel)
		{
			// prevent double loading of the same document
			this.Editor.SceneViewerMouseLeftButtonDoubleClick -= OnSceneEditorMouseLeftButtonDoubleClick;
			// Held until OnSaveAndClose or Clear disposes it, whichever runs first.
			_actionStackDisposable = projectViewModel.Model.ActionStack.Suppress();
		}

		public GroupNode<LorsaRa.Math.LinearAlgebra.Vector2>[] EditedNodes
		{
			get
			{
				return _editedNodes;
			}
			set
			{
				SetValue(nameof(EditedNodes), _editedNodes != value, value, ref _editedNodes);
			}
		}

		public override void Clear()
		{
			if (_actionStackDisposable != null)
			{
				_actionStackDisposable.Dispose();
				_actionStackDisposable = null;
			}

			// Setting null runs DoOnPropertyChanged, which unhooks the scene and clears it before
			// the base cleanup.
			this.EditedNodes = null;

			base.Clear();
		}

		protected override void InitCommands()
		{
			base.InitCommands();

			this.Commands.Add(OnUndo, OnCanUndo, "Undo", ResourceValue<string>.GetValue("Undo"));
			this.Commands.Add(OnRedo, OnCanRedo, "Redo", ResourceValue<string>.GetValue("Redo"));

			// Inherited project-level commands that do not apply to a block's contents are removed
			// from the set.
			this.Commands.Remove("DxfExport");
			this.Commands.Remove("ShowDetails");
			this.Commands.Remove("AddLWires");
			this.Commands.Remove("AddLPENWires");
			this.Commands.Remove("AddLNPEWires");
			this.Commands.Remove("AddLoadOutput");
			this.Commands.Remove("AddSymbol");
			this.Commands.Remove("CreateLinks");
			this.Commands.Remove("RemoveLinks");
			this.Commands.Remove("EditBlock");
			this.Commands.Add(OnCancelAndClose, null, "CancelAndClose", ResourceValue<string>.GetValue("Cancel"));
			this.Commands.Add(OnSaveAndClose, null, "SaveAndClose", ResourceValue<string>.GetValue("SaveAndClose"));
			this.Commands.Add(OnRenderWindowContainerLoaded, null, "RenderWindowContainerLoaded", "RenderWindowContainerLoaded");
		}

		/// <summary>
		/// The scene comes only from EditedNodes, never from the project.
		/// </summary>
		protected override void DoUpdateSceneFromProject()
		{
			// no-op
		}

		protected override void SetActionStackFromModel(Project project)
		{
			if (project != null)
			{
				// A fresh local stack sized like the project's, so undo here covers only block
				// edits.
				this.ActionStack = new LorsaRa.Common.Actions.ActionStack(project.ActionStack.Capacity);
			}
			else
			{
				this.ActionStack = null;
			}
		}

        protected override bool OnCanRemove()
        {
            // for edit block, allow to remove only text nodes
			var selectedNodes = this.Editor.SceneManager.SelectedNodes;

			// An empty selection cannot be removed; otherwise every selected node must be a text
			// node.
			if (selectedNodes.Count == 0)
			{
				return false;
			}
            
            return selectedNodes.All(n => n is TextNode<LorsaRa.Math.LinearAlgebra.Vector2>);
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);

			if (propertyName == nameof(EditedNodes))
			{
				// Detach from the previous scene before it is replaced, so its edits stop reaching
				// the local stack.
				RegisterNodeChanges(this.Editor.Scene, false);

				if (this.EditedNodes.IsNullOrEmpty())
				{
					this.Editor.Scene = null;
				}
				else
				{
					// clone
					var array = this.EditedNodes[0].Children.Select(n => n.CloneOrDefault(null)).ToArray();
					// Only the first edited node's children are cloned into the scene; on save
					// these contents go to every edited node.
					this.Editor.Scene = new SceneNode<LorsaRa.Math.LinearAlgebra.Vector2>(array);

					if (EditedNodes.Length == 1)
					{
                        // A single block allows prefix and position editing and passes its Tag to
                        // the scene; the flag is static, so it affects all text node view models.
                        TextNodeViewModel.AllowPrefixAndPositionEditation = true;
                        var sceneItem = this.Editor.Scene as ISceneItem;
						sceneItem.Tag = this.EditedNodes[0].Tag;
					}
					else
					{
                        TextNodeViewModel.AllowPrefixAndPositionEditation = false;
                    }
				}

				RegisterNodeChanges(this.Editor.Scene, true);
			}
		}

		protected override void InitSceneManagerPredicates()
		{
            // no-op
		}

		private void RegisterNodeChanges(ISceneNode<LorsaRa.Math.LinearAlgebra.Vector2> sceneNode, bool register)
		{
			if (sceneNode == null)
			{
				return;
			}

			if (register)
			{
				sceneNode.PropertyChanged += OnNodePropertyChanged;
			}
			else
			{
				sceneNode.PropertyChanged -= OnNodePropertyChanged;
			}
		}

		private void OnNodePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Changes are recorded on the local stack, not the project's.
			this.ActionStack.AddActionFromEvent(sender, e);
		}

		private void OnSaveAndClose()
		{
			if (_actionStackDisposable != null)
			{
				// Releasing the suppression first lets the project's stack record the transaction
				// below.
				_actionStackDisposable.Dispose();
				_actionStackDisposable = null;
			}

            using (Model.ActionStack.BeginTransaction(ResourceValue<string>.GetValue("EditBlock")))
            {
                foreach (var node in EditedNodes.Cast<GroupNode<LorsaRa.Math.LinearAlgebra.Vector2>>())
                {
                    // Each node gets its own clones, so no child instance is shared between edited
                    // nodes or with the editor scene.
                    node.Children.SetFrom(this.Editor.Scene.Children.Select(n => n.CloneOrDefault(null)).ToArray());

                    var product = node.Tag as Product;
                    if (product != null)
                    {
                        Helper.UpdateProductPositionAppearance(product);
                        Helper.UpdateElectricDescriptionAppearance(product);
                    }
                }
            }

			this.NavigateBack(true);
		}

		private void OnCancelAndClose()
		{
			this.NavigateBack(false);
		}

		private bool OnCanRedo()
		{
			return this.ActionStack.CanRedo;
		}

		private void OnRedo()
		{
			try
			{
				this.ActionStack.Redo();
			}
			catch (Exception ex)
			{
				// A failed redo is logged and the local history is cleared.
				ApplicationLog.Instance.AddException(ex);
				this.ActionStack.Clear();
			}
		}

		private bool OnCanUndo()
		{
			return this.ActionStack.CanUndo;
		}

		private void OnUndo()
		{
			try
			{
				this.ActionStack.Undo();
			}
			catch (Exception ex)
			{
				// Same recovery as for redo.
				ApplicationLog.Instance.AddException(ex);
				this.ActionStack.Clear();
			}
		}

        #region Event handlers

		private void OnRenderWindowContainerLoaded()
		{
			// Runs the ZoomAll command once the render window container has loaded.
			this.ExecuteCommand("ZoomAll");
		}

        #endregion
	}
}
