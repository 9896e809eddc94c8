/*
 * Node-level counterpart of the geometry factory's manipulation methods. Instead of a geometry and
 * explicit transformations, it takes the manipulated ISceneNode<V>, which itself carries
 * InverseTransformation and InverseGlobalTransformation.
 */
using System.Collections.Generic;

using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.Factories
{
    public interface INodeFactoryWithManipulationSupport<V>
        where V: struct, IVector<V, double>
    {
        bool                            AddManipulationNodes(
                                            ISceneNode<V>           manipulatedNode);
        ITransformation<V, double>      UpdateManipulatedNodeGeometry(
                                            ISceneNode<V>           manipulatedNode,
                                            List<ISceneNode<V>>     manipulationNodes,
                                            int                     changedNodeIndex);
    }
}
