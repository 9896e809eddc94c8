/*
 * Creates text scene nodes in two input steps. In the begin state the position follows the cursor
 * until it is fixed, and in the text value state Value is edited. Value is kept in step with the
 * edited node both ways: setting it writes to the node, and a change of the node's Value is copied
 * back by a PropertyChanged handler that moves whenever EditedNode changes. Returning to the begin
 * state clears Value.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.StateMachine;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.Factories
{
	public abstract class TextNodeFactory<V> : SceneNodeFactory<V>
		where V : struct, IVector<V, Double>
	{
		public static readonly IProperty ValueProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<TextNodeFactory<V>>("Value", true, false, new ResourceValue<String>("Text"));
		public static readonly String TextValueState = "TextValue";

		private String _value;

		protected TextNodeFactory() {}

		public override String Name { get { return ResourceValue<String>.GetValue("Text"); } }

		public Func<TextMaterial<V>> CreateMaterial { get; set; }

		public String Value
		{
			get { return _value; }
			set { SetValue("Value", _value != value, value, ref _value); }
		}

		public override IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				// Only the property that matters in the current step is offered: position first,
				// then the text.
				if (StateMachine.State == BeginState)
				{
					yield return ObservableWithStateMachine<V>.EditorDataProperty.SubProperty(EditorData<V>.PositionProperty);
				}
				else if (StateMachine.State == TextValueState)
				{
					yield return ValueProperty;
				}
			}
		}

		protected override String[] CreateStates()
		{
			return new[] { BeginState, TextValueState, EndState };
		}

		protected TextNode<V> EditedTextNode { get { return EditedNode as TextNode<V>; } }

		#region InputController

		protected override void OnStateChanged(String oldState, String newState)
		{
			// Cleared before the base handler runs, so a restarted creation does not carry over
			// the previous text.
			if (newState == BeginState)
			{
				Value = null;
			}
			base.OnStateChanged(oldState, newState);
		}

		protected override void DoOnPropertyChanged(String propertyName, Object newValue = null, Object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);
			if (propertyName == "Value")
			{
				// Before any node is being edited, the value is only stored locally.
				if (!EditedTextNode.IsNull())
				{
					EditedTextNode.Value = Value;
				}
			}
			else if (propertyName == "EditedNode")
			{
				// The handler moves from the old node to the new one, so only the current node
				// feeds back into Value.
				var oldSceneNode = oldValue as ISceneNode<V>;
				if (oldSceneNode != null)
				{
					oldSceneNode.PropertyChanged -= OnEditedNodePropertyChanged;
				}
				var newSceneNode = newValue as ISceneNode<V>;
				if (newSceneNode != null)
				{
					newSceneNode.PropertyChanged += OnEditedNodePropertyChanged;
				}
			}
		}

		protected override String GetMessage(String state)
		{
			if (state == BeginState)
			{
				return ResourceValue<String>.GetValue("SceneNodeFactory_ConfirmPoint");
			}
			else if (state == TextValueState)
			{
				return ResourceValue<String>.GetValue("Properties");
			}
			else
			{
				return null;
			}
		}

		#endregion InputController

		protected override FactoryMode[] CreateFactoryModes()
		{
			return new[]
			{
				new FactoryMode("Text", ResourceValue<String>.GetValue("Text"))
			};
		}

		protected override void PointMoved()
		{
			// Position tracks the cursor only in the begin state, and only until it is fixed.
			if (StateMachine.State == BeginState && !EditorData.IsPositionFixed)
			{
				V delta = CursorPositionRelativeToCreatedNode();
				EditorData.SetPosition(delta);
			}
		}

		protected override bool IsNodeValid(ISceneNode<V> sceneNode)
		{
			// Every node is accepted.
			return true;
		}

		#region OnEditedNodePropertyChanged

		private void OnEditedNodePropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only the Value property is mirrored; sender is the edited text node.
			if (e.SinglePropertyName() == "Value")
			{
				Value = (sender as TextNode<V>).Value;
			}
		}

		#endregion OnEditedNodePropertyChanged
	}
}
