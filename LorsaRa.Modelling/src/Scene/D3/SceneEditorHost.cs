/*
 * Hosts the 3D scene editor. The parameterless constructor creates a new 3D `SceneManager`, and
 * the default working plane is a 3D `WorkingPlane` node over a new `Plane`.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Modelling.WorkingPlane.D3;

namespace LorsaRa.Modelling.Scene.D3
{
    public class SceneEditorHost : global::LorsaRa.Modelling.Scene.SceneEditorHost<Vector3>
    {
        public SceneEditorHost()
            : this(new SceneManager())
        {
        }

        public SceneEditorHost(global::LorsaRa.Modelling.Scene.SceneManager<Vector3> sceneManager)
            : base(sceneManager)
        {
            // Announces the `SceneManager` property once base construction has set it.
            OnPropertyChanged("SceneManager", null, null);
        }

        protected override global::LorsaRa.Modelling.Scene.Nodes.WorkingPlane<Vector3> CreateDefaultWorkingPlane()
        {
            return new global::LorsaRa.Modelling.Scene.Nodes.D3.WorkingPlane(new Plane());
        }
    }
}
