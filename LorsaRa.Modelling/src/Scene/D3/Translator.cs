/*
 * Provides a 3D translator that builds matrix translations. While perpendicular translation is
 * allowed and the V key is held, it replaces the host's working plane with a line through the
 * cursor along the plane's normal, so moves run perpendicular to that plane. Entering this mode
 * saves the old working plane and the snapper's HitTestSceneNodes flag on the host's
 * ModellingHelper under string keys, and leaving it pops them back.
 */
using System.Linq;

using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.WorkingPlane.D3;

namespace LorsaRa.Modelling.Scene.D3
{
	public class Translator : LorsaRa.Modelling.Scene.Translator<Vector3>
	{
		public Translator()
		{
			AllowPerpendicularTranslation = true;
		}

		public bool AllowPerpendicularTranslation
		{
			get => _allowPerpendicularTranslation;
			set
			{
				if (value == _allowPerpendicularTranslation)
					return;
				_allowPerpendicularTranslation = value;
				// Disallowing while the mode is active restores the saved working plane at once.
				if (IsPerpendicularTranslationEnabled && !value)
					DisablePerpendicularWorkingPlane();
			}
		}

		private bool _allowPerpendicularTranslation;

		public bool IsPerpendicularTranslationEnabled { get; private set; }

		protected override ITransformation<Vector3, double> CreateTranslation(Vector3 offset)
		{
			return MatrixD3.Translation(offset);
		}

		protected override void OnIsEnabledChanged()
		{
			base.OnIsEnabledChanged();

			if (Observable == null)
				return;
			if (IsEnabled)
			{
				if (AllowPerpendicularTranslation)
				{
					Observable.SceneViewerKeyDown += OnSceneEditorKeyDown;
					Observable.SceneViewerKeyUp += OnSceneEditorKeyUp;

					// If V is already held when the translator becomes enabled, the mode starts
					// without waiting for a key-down event.
					if (NavigationService.Current.IsKeyDown(MVVMKey.V))
						EnablePerpendicularWorkingPlane();
				}
			}
			else
			{
				Observable.SceneViewerKeyDown -= OnSceneEditorKeyDown;
				Observable.SceneViewerKeyUp -= OnSceneEditorKeyUp;
				// Disabling also leaves the perpendicular mode if it is active.
				DisablePerpendicularWorkingPlane();
			}
		}

		private void OnSceneEditorKeyDown(object sender, ValueEventArgs<MVVMKey> e)
		{
			if (!AllowPerpendicularTranslation)
				return;

			if (e.Value == MVVMKey.V)
				EnablePerpendicularWorkingPlane();
		}

		private void OnSceneEditorKeyUp(object sender, ValueEventArgs<MVVMKey> e)
		{
			if (!AllowPerpendicularTranslation)
				return;

			if (e.Value == MVVMKey.V)
				DisablePerpendicularWorkingPlane();
		}

		private void EnablePerpendicularWorkingPlane()
		{
			if (IsPerpendicularTranslationEnabled)
				return;

			ISceneEditorHost<Vector3> host = Observable as ISceneEditorHost<Vector3>;
			LorsaRa.Modelling.Scene.Nodes.D3.WorkingPlane currentWP = host.WorkingPlane as LorsaRa.Modelling.Scene.Nodes.D3.WorkingPlane;
			// Only a planar working plane can be swapped; for any other geometry the mode is not
			// entered.
			if (!(currentWP.Geometry is Plane))
				return;

			// The cursor's world position is kept so the restored plane can be moved to it on
			// exit.
			this.PreviousPosition = host.CursorPositionInWorld;
			host.ModellingHelper.PushValue<WorkingPlane<Vector3>>("Translator.WorkingPlane", host.WorkingPlane);
			Line newWPGeometry = new Line(host.CursorPositionInWorld, currentWP.Normal, LineTypes.Line);
			host.WorkingPlane = new LorsaRa.Modelling.Scene.Nodes.D3.WorkingPlane(newWPGeometry);

			Snapper snapper = Observable.Observers.FirstOrDefault(o => o is Snapper) as Snapper;
			if (snapper != null)
			{
				host.ModellingHelper.PushValue<bool>("Translator.HitTestSceneNodes", snapper.Settings.HitTestSceneNodes);
				// Hit testing of scene nodes is switched off while the line serves as the working
				// plane, and the old flag is saved so it can be restored.
				snapper.Settings.HitTestSceneNodes = false;
			}

			IsPerpendicularTranslationEnabled = true;
		}

		private void DisablePerpendicularWorkingPlane()
		{
			if (!IsPerpendicularTranslationEnabled)
				return;

			ISceneEditorHost<Vector3> host = Observable as ISceneEditorHost<Vector3>;
			// If the working plane is no longer a line, nothing is restored and the mode stays
			// marked active.
			if (!((host.WorkingPlane as LorsaRa.Modelling.Scene.Nodes.D3.WorkingPlane).Geometry is Line))
				return;

			LorsaRa.Modelling.Scene.Nodes.D3.WorkingPlane oldWP;
			if (!host.ModellingHelper.TryPopValue<LorsaRa.Modelling.Scene.Nodes.D3.WorkingPlane>("Translator.WorkingPlane", out oldWP))
				oldWP = new LorsaRa.Modelling.Scene.Nodes.D3.WorkingPlane(new Plane());

			Vector3 wpOrigin = Vector3.Zero;
			oldWP.GlobalTransformation?.TransformPoint(ref wpOrigin);
			// Moves the restored plane so its transformed origin lands on PreviousPosition; for
			// example, an origin at (0,0,0) and PreviousPosition (2,0,5) give a translation of
			// (2,0,5).
			Vector3 offset = PreviousPosition - wpOrigin;
			oldWP.Transform(MatrixD3.Translation(offset));
			host.WorkingPlane = oldWP;

			Snapper snapper = Observable.Observers.FirstOrDefault(o => o is Snapper) as Snapper;
			if (snapper != null)
			{
				snapper.Settings.HitTestSceneNodes = host.ModellingHelper.PopValue<bool>("Translator.HitTestSceneNodes");
			}

			IsPerpendicularTranslationEnabled = false;
		}
	}
}
