/*
 * Process-wide registry, one per vector type V, of functions that build a RenderWindow for a scene
 * viewer host, chosen either by a context string or through a single default. Callers fill
 * Implementations or DefaultImplementation first and then call CreateRenderWindow.
 */
using LorsaRa.Math.LinearAlgebra;
using System;
using System.Collections.Generic;

namespace LorsaRa.Modelling.Scene
{
    public class RenderWindowFactory<V> where V : struct, IVector<V, double>
    {
        /// <summary>
        /// The private constructor keeps this the only instance for each V.
        /// </summary>
        public static readonly RenderWindowFactory<V> Instance = new RenderWindowFactory<V>();

        private Dictionary<string, Func<ISceneViewerHost<V>, RenderWindow<V>>> _implementations;
        private Func<ISceneViewerHost<V>, RenderWindow<V>> _defaultImplementation;


        private RenderWindowFactory()
        {
            _implementations = new Dictionary<string, Func<ISceneViewerHost<V>, RenderWindow<V>>>();
        }


        public Dictionary<string, Func<ISceneViewerHost<V>, RenderWindow<V>>> Implementations
        {
            get { return _implementations; }
        }

        public Func<ISceneViewerHost<V>, RenderWindow<V>> DefaultImplementation
        {
            get { return _defaultImplementation; }
            set { _defaultImplementation = value; }
        }

        public RenderWindow<V> CreateRenderWindow(ISceneViewerHost<V> sceneViewerControl, string context)
        {
            Func<ISceneViewerHost<V>, RenderWindow<V>> impl;
            // An unregistered context yields null rather than an exception; a null context throws
            // from the dictionary lookup.
            if (_implementations.TryGetValue(context, out impl))
            {
                return impl(sceneViewerControl);
            }
            else
            {
                return null;
            }
        }

        public RenderWindow<V> CreateRenderWindow(ISceneViewerHost<V> sceneViewerControl)
        {
            // Returns null until a default has been set.
            if (_defaultImplementation != null)
            {
                return _defaultImplementation(sceneViewerControl);
            }
            else
            {
                return null;
            }
        }
    }
}
