using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using System;
using LorsaRa.Modelling.Scene.Nodes;
using Collections = LorsaRa.Common.Collections;
using static LorsaRa.Math.LinearAlgebra.Helper;
using static LorsaRa.Math.LinearAlgebra.MatrixD2;

namespace LorsaRa.Modelling.Scene.D2
{
    /// <summary>
    /// Provides a two-dimensional <see cref="Vector2"/> <see cref="SceneViewerHost{TVector}"/> implementation.
    /// </summary>
    public class SceneViewerHost : SceneViewerHost<Vector2>
    {
        /// <summary>
        /// Initializes a new <see cref="SceneViewerHost"/> instance.
        /// </summary>
        public SceneViewerHost()
            : this(new SceneManager())
        {
        }

        /// <summary>
        /// Initializes a new <see cref="SceneViewerHost"/> instance.
        /// </summary>
        /// <param name="sceneManager">The <see cref="Vector2"/> <see cref="SceneManager"/> object of the <see cref="SceneViewerHost"/>.</param>
        public SceneViewerHost(SceneManager<Vector2> sceneManager)
            : base(sceneManager)
        {
        }

        /// <inheritdoc/>
        protected override Nodes.WorkingPlane<Vector2> CreateDefaultWorkingPlane()
        {
            // The viewer's base working plane is put on a zero layer built by
            // Helper.CreateZeroLayer.
            return
                new Nodes.D2.WorkingPlane(new WorkingPlane.D2.Plane())
                {
                    Layer = Helper.CreateZeroLayer(),
                };
        }
    }
}
