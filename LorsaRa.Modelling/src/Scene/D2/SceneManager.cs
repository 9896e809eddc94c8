/*
 * Supplies the two-dimensional bounding volume hierarchy for the scene manager. The scene nodes
 * and their bounding boxes are passed unchanged, in the given order, to the D2 hierarchy, which
 * becomes the manager's spatial index.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Nodes;
using System;
using System.Collections.Generic;

namespace LorsaRa.Modelling.Scene.D2
{
    /// <summary>
    /// Provides a two-dimensional <see cref="Vector2"/>
    /// <see cref="SceneManager{TVector}"/> implementation.
    /// </summary>
    public class SceneManager
        : SceneManager<Vector2>
    {
        /// <inheritdoc/>
        protected override Math.LinearAlgebra.Geometry.BoundingVolumeHierarchy<ISceneNode<Vector2>, Vector2>
            CreateBoundingVolumeHierarchy(
                IList<ISceneNode<Vector2>> nodes, IList<PointTuple<Vector2>> boundingBoxes)
        {
            return
                new Math.LinearAlgebra.Geometry.D2.BoundingVolumeHierarchy<ISceneNode<Vector2>>(
                    nodes, boundingBoxes);
        }
    }

}
