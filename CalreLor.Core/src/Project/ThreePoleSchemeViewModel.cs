/*
 * Specializes the scheme view model for the three-pole scheme: it gives the base class the
 * three-pole camera setting, the shared three-pole symbol list and the matching project view, and
 * builds the standard wire sets. Each wire builder reads the wire length and grid step when it is
 * called. It then places labelled lines one grid step apart, starting at offset zero and moving in
 * the negative direction, and returns them as a new array in that order.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using System.Collections.Generic;
using System.Linq;
using CollectionHelper = LorsaRa.Common.Collections.Helper;

namespace CalreLor.Core.Project {
	public class ThreePoleSchemeViewModel : SchemeViewModel {
		public ThreePoleSchemeViewModel(ProjectViewModel projectViewModel) : base(projectViewModel) { }


		protected override DynamicProperty ProjectCameraProperty { get { return Helper.ThreePoleSchemeCameraProperty; } }
		/// <summary>
		/// Symbols come from the application-wide projects view model, so every three-pole scheme
		/// uses the same list.
		/// </summary>
		protected override IList<ISceneNode<Vector2>> GeneralSymbols { get { return (AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel as ProjectsViewModel).ThreePoleSchemeSymbols; } }


		protected override ProjectView ProjectView { get { return ProjectView.ThreePoleScheme; } }

		public override ISceneNode<Vector2>[] CreateLPENWires() {
			double length = SchemeViewModel.GetWiresLength();
			double gridStep = ApplicationSettings.Instance.GetValue<double>(Helper.SchemeGridStepProperty);

			List<ISceneNode<Vector2>> wires = new List<ISceneNode<Vector2>>();
			CollectionHelper.Add(wires, CreateLineNode(length, 0, "L1"));
			CollectionHelper.Add(wires, CreateLineNode(length, -gridStep, "L2"));
			CollectionHelper.Add(wires, CreateLineNode(length, -2 * gridStep, "L3"));
			// PEN takes the fourth slot at -3 grid steps and is drawn dash-dotted; with a grid
			// step of 10 the offsets are 0, -10, -20 and -30.
			CollectionHelper.Add(wires, CreateLineNode(length, -3 * gridStep, "PEN", Helper.CreateCurveDashedDotMaterial(DefaultColor)));

			return wires.ToArray();
		}
		public override ISceneNode<Vector2>[] CreateLNPEWires() {
			double length = SchemeViewModel.GetWiresLength();
			double gridStep = ApplicationSettings.Instance.GetValue<double>(Helper.SchemeGridStepProperty);

			List<ISceneNode<Vector2>> wires = new List<ISceneNode<Vector2>>();
			CollectionHelper.Add(wires, CreateLineNode(length, 0, "L1"));
			CollectionHelper.Add(wires, CreateLineNode(length, -gridStep, "L2"));
			CollectionHelper.Add(wires, CreateLineNode(length, -2 * gridStep, "L3"));

			// N and PE take the fourth and fifth slots and are told apart by dashed versus
			// dash-dotted material.
			CollectionHelper.Add(wires, CreateLineNode(length, -3 * gridStep, "N", Helper.CreateCurveDashedMaterial(DefaultColor)));
			CollectionHelper.Add(wires, CreateLineNode(length, -4 * gridStep, "PE", Helper.CreateCurveDashedDotMaterial(DefaultColor)));

			return wires.ToArray();
		}
		public override ISceneNode<Vector2>[] CreateLWires() {
			double length = SchemeViewModel.GetWiresLength();
			double gridStep = ApplicationSettings.Instance.GetValue<double>(Helper.SchemeGridStepProperty);

			List<ISceneNode<Vector2>> wires = new List<ISceneNode<Vector2>>();
			// This set has only the three L lines, with no N, PE or PEN wire.
			CollectionHelper.Add(wires, CreateLineNode(length, 0, "L1"));
			CollectionHelper.Add(wires, CreateLineNode(length, -gridStep, "L2"));
			CollectionHelper.Add(wires, CreateLineNode(length, -2 * gridStep, "L3"));

			return wires.ToArray();
		}
	}
}
