/*
 * Runs a two-state pointer interaction over Vector2 points for choosing macro content, with its
 * name and prompt taken from resource strings. The flag is raised only while base.OnEnter runs, so
 * MoveStateForwardAfterPointConfirmed returns true only for calls made during entry.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Data;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;

namespace CalreLor.Core.Macros
{
    public class MacroContentSelector : ObservableWithStateMachine<Vector2>
    {
		public override string Name
		{
			get
			{
				return ResourceValue<string>.GetValue("Macro");
			}
		}

		private bool _moveStateForwardAfterPointConfirmed = false;

		protected override string[] CreateStates()
		{
			return new string[]
			{
				BeginState, EndState
			};
		}


		protected override string GetMessage(string state)
		{
			return ResourceValue<string>.GetValue("SelectMacroContent");
		}

		protected override void PointMoved()
		{
		}

		public override void OnEnter()
		{
			// The flag is lowered again as soon as base.OnEnter returns, so later point
			// confirmations see false.
			_moveStateForwardAfterPointConfirmed = true;
			base.OnEnter();
			_moveStateForwardAfterPointConfirmed = false;
		}

		protected override bool MoveStateForwardAfterPointConfirmed()
		{
			return _moveStateForwardAfterPointConfirmed;
		}

		public MacroContentSelector() : base(false, true)
		{
		}
	}
}
