/*
 * Geometry viewers create and update IGeometryView<V> objects for a scene node view. They also
 * react to material property changes and queue parameter block updates. The compatibility checks
 * they inherit from IViewer apply to ISceneNodeView<V>.
 */
using System.ComponentModel;

using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Views;

namespace LorsaRa.Modelling.Scene.Viewers
{
    public interface IGeometryViewer<V>: IViewer<V, ISceneNodeView<V>>
        where V: struct, IVector<V, double>
    {
        IGeometryView<V>                Create(
                                            ISceneNodeView<V>       view);
        bool                            Update(IGeometryView<V>     viewGeometry);
        bool                            OnMaterialPropertyChanged(
                                            PropertyChangedEventArgs e);
        void                            EnqueParametersBlockUpdate(
                                            IGeometryView<V>        geometryView);
    }

    /// <summary>
    /// The two Create methods differ only in return type. A class implementing both therefore needs
    /// at least one of them as an explicit interface implementation, unless T is
    /// IGeometryView&lt;V&gt;.
    /// </summary>
    public interface IGeometryViewer<T, V>: IGeometryViewer<V>
        where V: struct, IVector<V, double>
    {
        T                               Create(
                                            ISceneNodeView<V>       view);
        bool                            Update(
                                            T                       viewGeometry);
    }
}
