using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using System.Xml.Serialization;
using LorsaRa.Modelling.Scene.Nodes;
using Collections = LorsaRa.Common.Collections;

namespace LorsaRa.Modelling.Scene.D2
{
    /// <summary>
    /// Provides a two-dimensional <see cref="Vector2"/> <see cref="SceneEditorHost{TVector}"/> implementation.
    /// </summary>
    public class SceneEditorHost : SceneEditorHost<Vector2>
    {
        #region constructors
        /// <summary>
        /// Initializes a new <see cref="SceneEditorHost"/> instance.
        /// </summary>
        public SceneEditorHost()
            : this(new SceneManager())
        {
        }

        /// <summary>
        /// Initializes a new <see cref="SceneEditorHost"/> instance.
        /// </summary>
        /// <param name="sceneManager">The <see cref="SceneManager"/> object of the <see cref="SceneEditorHost"/>.</param>
        public SceneEditorHost(SceneManager<Vector2> sceneManager)
            : base(sceneManager)
        {
        }
        #endregion

        /// <inheritdoc/>
        protected override Nodes.WorkingPlane<Vector2> CreateDefaultWorkingPlane()
        {
            // The default working plane wraps a default 2D plane. Unlike the viewer host's
            // version, it is given no layer here.
            return new Nodes.D2.WorkingPlane(new WorkingPlane.D2.Plane());
        }
    }
}
