/*
 * A disposable view of one geometry, tied to its node view and geometry viewer. Material is
 * get-only and changes through SetMaterial, and the view carries a vertex declaration.
 */
using System;

using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;

namespace LorsaRa.Modelling.Scene.Views
{
    public interface IGeometryView<V>: IDisposable
        where V: struct, IVector<V, double>
    {
        ISceneNodeView<V>               SceneNodeView { get; }
        IGeometryViewer<V>              GeometryViewer { get; }
        IMaterial<V>                    Material { get; }
        VertexDeclaration               VertexDeclaration { get; }

        void                            SetMaterial(IMaterial<V> value);
    }
}
