/*
 * Base factory contract. It observes ISceneViewerHost<V>, so it fits the host's Observers list,
 * and it can be enabled and raises property changes. It holds node templates and settable add and
 * remove delegates that take a node and a scene manager.
 */
using System;
using System.ComponentModel;

using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.Factories
{
    public interface ISceneNodeFactory<V>: LorsaRa.Common.IObserver<ISceneViewerHost<V>>,
                                           IEnableableWritable, INotifyPropertyChanged
        where V: struct, IVector<V, double>
    {
        ISceneNode<V>                   ManipulationNodeTemplate{ get; set; }
        ISceneNode<V>                   EdgeMidPointTemplate    { get; set; }
        Action<ISceneNode<V>, 
               ISceneManager<V>>        AddNodeToEditor         { get; set; }
        Action<ISceneNode<V>, 
               ISceneManager<V>>        RemoveNodeFromEditor    { get; set; }
    }
}
