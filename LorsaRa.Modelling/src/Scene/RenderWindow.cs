/*
 * Bundles a render window host with a scene viewer in the tool's vector space and a 2D scene
 * viewer, registers both viewers with the host at construction, and maps points from the first
 * viewer's world into the second's.
 */
using LorsaRa.Common;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Viewers;

namespace LorsaRa.Modelling.Scene
{
    public class RenderWindow<V> where V : struct, IVector<V, double>
    {
        public RenderWindow(IRenderWindowHost host, ISceneViewer<V> sceneViewer, ISceneViewer<Vector2> sceneViewer2D)
        {
            ValidationHelper.ValidateNonNullArgument(host, nameof(host));
            ValidationHelper.ValidateNonNullArgument(sceneViewer, nameof(SceneViewer));
            ValidationHelper.ValidateNonNullArgument(sceneViewer2D, nameof(SceneViewer2D));

            Host = host;
            SceneViewer = sceneViewer;
            SceneViewer2D = sceneViewer2D;

            Host.AddSceneViewer(SceneViewer);
            Host.AddSceneViewer(SceneViewer2D);
        }

        public IRenderWindowHost Host { get; }
        public ISceneViewer<V> SceneViewer { get; }
        public ISceneViewer<Vector2> SceneViewer2D { get; }

        /// <summary>
        /// Maps a world point of SceneViewer through its viewport into the world of SceneViewer2D.
        /// </summary>
        public bool TryTransformPointTo2d(V point, out Vector2 point2d)
        {
            point2d = default(Vector2);
            // A point the world-to-viewport transform cannot map yields false, with point2d left
            // at default. Only the first two viewport components are carried over; any further
            // component is dropped before the 2D viewport-to-world mapping.
            if (!SceneViewer.WorldToViewport.TryTransformPoint(ref point))
                return false;
            point2d = SceneViewer2D.ViewportToWorld.TransformPoint(new Vector2(point[0], point[1]));
            return true;
        }

    }
}
