/*
 * Hosts the 3D scene viewer. It passes the scene manager to the base class, and its default
 * working plane is a 3D `WorkingPlane` node over a new `Plane`.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Modelling.WorkingPlane.D3;

namespace LorsaRa.Modelling.Scene.D3
{
	public class SceneViewerHost : global::LorsaRa.Modelling.Scene.SceneViewerHost<Vector3>
	{
		public SceneViewerHost(global::LorsaRa.Modelling.Scene.SceneManager<Vector3> sceneManager)
			: base(sceneManager)
		{
		}

		protected override global::LorsaRa.Modelling.Scene.Nodes.WorkingPlane<Vector3> CreateDefaultWorkingPlane()
		{
			return new global::LorsaRa.Modelling.Scene.Nodes.D3.WorkingPlane(new Plane());
		}
	}
}
