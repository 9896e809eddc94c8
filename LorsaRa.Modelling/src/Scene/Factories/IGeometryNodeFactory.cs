/*
 * Extends the scene node factory contract with editing of a geometry through manipulation nodes.
 * CanEditGeometry reports whether a geometry can be edited, and AddManipulationNodes takes the
 * node and its geometry and returns a bool. CreateManipulationNodes fills a list the caller
 * supplies, using the global transformation, and UpdateManipulationNodes refreshes that same list.
 * UpdateManipulatedNodeGeometry goes the other way: it takes both inverse transformations and
 * returns a transformation. CreateMaterial is a settable delegate, so whoever assigns it decides
 * which material the factory gets.
 */
using System;
using System.Collections.Generic;

using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.Factories
{
    public interface IGeometryNodeFactory<V>: ISceneNodeFactory<V>
        where V: struct, IVector<V, double>
    {
        Func<IMaterial<V>>              CreateMaterial { get; set; }

        bool                            CanEditGeometry(IGeometry<V> geometry);
        bool                            AddManipulationNodes(
                                            ISceneNode<V>           manipulatedNode, 
                                            IGeometry<V>            geometry);
        /// <summary>
        /// changedNodeIndex names a position in manipulationNodes, the list that
        /// CreateManipulationNodes fills.
        /// </summary>
        ITransformation<V, double>      UpdateManipulatedNodeGeometry(
                                            ITransformation<V, double>  inverseGlobalTransformation,
                                            ITransformation<V, double>  inverseTransformation,
                                            IGeometry<V>                geometry,
                                            List<ISceneNode<V>>         manipulationNodes,
                                            int                         changedNodeIndex);
        void                            CreateManipulationNodes(
                                            ITransformation<V, double>  globalTransformation,
                                            IGeometry<V>                geometry,
                                            List<ISceneNode<V>>         manipulationNodes);
        bool                            UpdateManipulationNodes(
                                            ITransformation<V, double>  globalTransformation,
                                            IGeometry<V>                geometry, 
                                            List<ISceneNode<V>>         manipulationNodes);
    }
}
