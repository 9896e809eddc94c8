/*
 * A scene viewer host that owns one ModellingHelper, created against itself in the constructor,
 * and lists its attached scene node factories by filtering Observers, so the list follows
 * subscriptions.
 */
using LorsaRa.Common;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Factories;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Modelling.Scene
{
    public abstract class SceneEditorHost<V> : SceneViewerHost<V>, ISceneEditorHost<V> where V : struct, IVector<V, double>
    {
        public SceneEditorHost(SceneManager<V> sceneManager) : base(sceneManager)
        {
            ModellingHelper = new ModellingHelper<V>(this);
        }

        public ModellingHelper<V> ModellingHelper { get; }

        public IEnumerable<SceneNodeFactory<V>> Factories
        {
            get { return this.Observers.OfType<SceneNodeFactory<V>>(); }
        }
    }
}
