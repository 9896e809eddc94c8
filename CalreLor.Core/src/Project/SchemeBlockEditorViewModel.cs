/*
 * Edits the children of one or more group nodes in a separate scene with its own undo history,
 * then writes the result back to every edited node. Setting EditedNodes rebuilds the scene from
 * clones of the first node's children. It also hooks the scene's property changes into a local
 * action stack. The project's action stack stays suppressed from construction until Clear or save
 * releases it. Saving clones the scene children into each edited node inside one transaction on
 * the project's action stack and refreshes product appearance. Cancelling only navigates back.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using LorsaRa.UI;
using System;
using System.Linq;

namespace CalreLor.Core.Project
{
    public class SchemeBlockEditorViewModel : SchemeViewModel
    {
        private IDisposable _actionStackDisposable;
        private GroupNode<Vector2>[] _editedNodes;

        public SchemeBlockEditorViewModel(ProjectViewModel projectViewModel)
            : base(projectViewModel)
        {
            // The block editor drops this double-click handling.
            Editor.SceneViewerMouseLeftButtonDoubleClick -= OnSceneEditorMouseLeftButtonDoubleClick;
            // Held until Clear or OnSaveAndClose disposes it; while held, the project's action
            // stack is suppressed.
            _actionStackDisposable = projectViewModel.Model.ActionStack.Suppress();
        }

        public GroupNode<Vector2>[] EditedNodes
        {
            get { return _editedNodes; }
            set { SetValue(nameof(EditedNodes), _editedNodes != value, value, ref _editedNodes); }
        }


        public override void Clear()
        {
            // The null check lets either Clear or save release the suppression without disposing
            // it twice.
            if (_actionStackDisposable != null)
            {
                _actionStackDisposable.Dispose();
                _actionStackDisposable = null;
            }
            EditedNodes = null;
            base.Clear();
        }


        protected override void InitCommands()
        {
            base.InitCommands();

            // Undo and Redo act on the local ActionStack, not the project's.
            this.Commands.Add(
                OnUndo, 
                OnCanUndo, 
                "Undo", 
                LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Undo"));
            this.Commands.Add(
                OnRedo, 
                OnCanRedo, 
                "Redo", 
                LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Redo"));
            // These inherited commands are not offered in the block editor.
            this.Commands.Remove("DxfExport");
            this.Commands.Remove("ShowDetails");
            this.Commands.Remove("AddLWires");
            this.Commands.Remove("AddLPENWires");
            this.Commands.Remove("AddLNPEWires");
            this.Commands.Remove("AddLoadOutput");
            this.Commands.Remove("AddPageBorder");
            this.Commands.Remove("AddSymbol");
            this.Commands.Remove("CreateLinks");
            this.Commands.Remove("RemoveLinks");
            this.Commands.Remove("EditBlock");
            // The next three commands take no can-execute predicate.
            this.Commands.Add(
                OnCancelAndClose,
                (Func<bool>)null,
                "CancelAndClose",
                LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Cancel"));
            this.Commands.Add(
                OnSaveAndClose,
                (Func<bool>)null,
                "SaveAndClose",
                LorsaRa.Common.Collections.ResourceValue<string>.GetValue("SaveAndClose"));
            this.Commands.Add(
                OnRenderWindowContainerLoaded,
                (Func<bool>)null,
                "RenderWindowContainerLoaded",
                "RenderWindowContainerLoaded");
        }


        /// <summary>
        /// Left empty: the scene here is built from EditedNodes, not from the project.
        /// </summary>
        protected override void DoUpdateSceneFromProject()
        {
        }


        protected override void SetActionStackFromModel(Project project)
        {
            // A fresh stack with the project's capacity, so block edits and their undo history
            // stay apart from the project's history.
            if (project != null)
                ActionStack = new LorsaRa.Common.Actions.ActionStack(project.ActionStack.Capacity);
            else
                ActionStack = null;
        }


        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == "EditedNodes")
            {
                // Unhooks the old scene before it is replaced and hooks the new one at the end, so
                // only the current scene feeds the action stack.
                RegisterNodeChanges(Editor.Scene, false);
                if (EditedNodes.IsNullOrEmpty())
                    Editor.Scene = null;
                else
                {
                    // Only the first edited node's children seed the scene. They are cloned, so
                    // edits leave the originals untouched until save.
                    var nodes = EditedNodes[0].Children.Select(n => n.CloneOrDefault()).ToArray();
                    Editor.Scene = new SceneNode<Vector2>(nodes);

                    // The scene tag and prefix and position editing of text nodes are enabled only
                    // for a single edited node.
                    if (EditedNodes.Length == 1)
                    {
                        TextNodeViewModel.AllowPrefixAndPositionEditation = true;
                        Editor.Scene.Tag = EditedNodes[0].Tag;
                    }
                    else
                        TextNodeViewModel.AllowPrefixAndPositionEditation = false;
                }
                RegisterNodeChanges(Editor.Scene, true);
            }
        }

        protected override void InitSceneManagerPredicates()
        {
        }


        private void OnSaveAndClose()
        {
            // The suppression is released before the transaction starts, so the write-back is made
            // while the project's action stack is active again.
            if (_actionStackDisposable != null)
            {
                _actionStackDisposable.Dispose();
                _actionStackDisposable = null;
            }
            using (Model.ActionStack.BeginTransaction(LorsaRa.Common.Collections.ResourceValue<string>.GetValue("EditBlock")))
            {
                foreach (GroupNode<Vector2> node in EditedNodes)
                {
                    // Clones are taken separately for each edited node rather than shared between
                    // them.
                    node.Children.SetFrom(Editor.Scene.Children.Select(n => n.CloneOrDefault()).ToArray());
                    Product product = node.Tag as Product;
                    // Only nodes tagged with a Product get their position and electric description
                    // appearance refreshed.
                    if (product != null)
                    {
                        Helper.UpdateProductPositionAppearance(product);
                        Helper.UpdateElectricDescriptionAppearance(product);
                    }
                }
            }
            NavigateBack(true);
        }


        private void OnCancelAndClose()
        {
            NavigateBack(false);
        }
        

        private bool OnCanRedo()
        {
            return ActionStack.CanRedo;
        }


        private void OnRedo()
        {
            try
            {
                ActionStack.Redo();
            }
            catch (Exception ex)
            {
                // A failed redo is logged and the whole local history is cleared, leaving nothing
                // to undo or redo afterwards.
                LorsaRa.Common.ApplicationLog.Instance.AddException(ex);
                ActionStack.Clear();
            }
        }


        private bool OnCanUndo()
        {
            return ActionStack.CanUndo;
        }


        private void OnUndo()
        {
            try
            {
                ActionStack.Undo();
            }
            catch (Exception ex)
            {
                // Same recovery as OnRedo.
                LorsaRa.Common.ApplicationLog.Instance.AddException(ex);
                ActionStack.Clear();
            }
        }


        /// <summary>
        /// A null scene is ignored, which covers clearing EditedNodes and the first assignment.
        /// </summary>
        private void RegisterNodeChanges(ISceneNode<Vector2> sceneNode, bool register)
        {
            if (sceneNode == null)
                return;

            if (register)
                sceneNode.PropertyChanged += OnNodePropertyChanged;
            else
                sceneNode.PropertyChanged -= OnNodePropertyChanged;
        }


        /// <summary>
        /// Each property change raised by the scene root becomes an entry in the local ActionStack,
        /// which Undo and Redo then replay.
        /// </summary>
        private void OnNodePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ActionStack.AddActionFromEvent(sender, e);
        }


        /// <summary>
        /// Fits the view to the scene once the render container has loaded.
        /// </summary>
        private void OnRenderWindowContainerLoaded()
        {
            ExecuteCommand("ZoomAll");
        }
    }
}
