/*
 * Rotates the items of a single selected grid factory node by setting its ItemRotation instead of
 * moving scene nodes. On enable, the rotator saves a copy of the grid's current ItemRotation. Each
 * ApplyRotation then sets ItemRotation to that saved base appended with the current rotation, so
 * rotation is measured from the state at enable time. Rotations are always built around the
 * origin.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.Factories.D3;

namespace LorsaRa.Modelling.Scene.D3
{
	public class GridNodeItemsRotator : Rotator
	{
		#region private fields

		private ITransformation<Vector3, double> _originalRotation = null;

		#endregion

		#region public override string Name

		public override string Name
		{
			get
			{
				return ResourceValue<string>.GetValue("GridNodeItemsRotator");
			}
		}

		#endregion

		#region protected override void ApplyRotation(ITransformation<Vector3, double> rotation, ITransformation<Vector3, double> previousInverseRotation)

		protected override void ApplyRotation(ITransformation<Vector3, double> rotation, ITransformation<Vector3, double> previousInverseRotation)
		{
			GridNodeFactory gridNode = GetGridNode();

			if(gridNode == null)
				return;

			// With no saved base, the rotation replaces ItemRotation outright.
			if(_originalRotation != null)
				gridNode.ItemRotation = _originalRotation.Append(rotation);
			else
				gridNode.ItemRotation = rotation;
		}
		#endregion

		#region protected override ITransformation<Vector3, double> CreateRotatorTransformation(double angle, Vector3 centerOfRotation)

		protected override ITransformation<Vector3, double> CreateRotatorTransformation(double angle, Vector3 centerOfRotation)
		{
			return base.CreateRotatorTransformation(angle, Vector3.Zero);
		}

		#endregion

		#region protected override void OnIsEnabledChanged()

		protected override void OnIsEnabledChanged()
		{
			base.OnIsEnabledChanged();

			if(IsEnabled)
			{
				// The base is reset on every enable so that a base saved in an earlier session is
				// not reused.
				_originalRotation = null;

				GridNodeFactory gridNode = GetGridNode();

				if(gridNode == null)
					return;

				// A clone is stored so that later edits to ItemRotation do not change the saved
				// base. If the grid has no rotation, no base is kept.
				if(gridNode.ItemRotation != null)
					_originalRotation = gridNode.ItemRotation.Clone() as ITransformation<Vector3, double>;
			}
		}

		#endregion

		#region private GridNodeFactory GetGridNode()

		private GridNodeFactory GetGridNode()
		{
			INotifyChangeList<ISceneNode<Vector3>> selectedNodes = Observable.SceneManager.SelectedNodes;

			// Only a single selected node that is a GridNodeFactory qualifies. No selection,
			// several nodes or another node type give null, and both callers then do nothing.
			if(selectedNodes == null || selectedNodes.Count != 1)
				return null;

			return selectedNodes[0] as GridNodeFactory;
		}

		#endregion
	}
}
