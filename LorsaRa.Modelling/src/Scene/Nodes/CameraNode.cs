/*
 * Abstract base for camera scene nodes. Subclasses supply zoom, viewport size, projection and the
 * view-matrix computation, and this class holds the resulting view transformation. The view is
 * recomputed through UpdateViewMatrix after the node is activated from a reader and after its
 * global transformation is cleared, so it follows the node's placement.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Modelling.Scene.Nodes
{
    public abstract class CameraNode<V> : SceneNode<V>, ICameraNode<V>
        where V : struct, IVector<V, double>
    {
        private ITransformation<V, double> _view;

        #region ICameraNode<V> Members

        public abstract void Zoom(IBoundingBox<V> bounding, V padding, SizeModes3D mode, double aspectRatio);

        public abstract Size2 GetViewportSize(double aspectRatio);

        /// <summary>
        /// Gets the projection transformation.
        /// </summary>
        public abstract ITransformation<V, double> Projection(double aspectRatio);

        protected abstract void UpdateViewMatrix();

        public ITransformation<V, double> View
        {
            get { return _view; }
            // Assignments go through SetValue under the name "View", so UpdateViewMatrix
            // implementations should set this property rather than the field for the change to be
            // reported.
            protected set { SetValue<ITransformation<V, double>>("View", value, ref _view); }
        }

        #endregion

        public override void OnActivated(IReader reader)
        {
            base.OnActivated(reader);
            // Base activation runs first, so the view is computed from the state it restores.
            UpdateViewMatrix();
        }

        protected override void ClearGlobalTransformation()
        {
            base.ClearGlobalTransformation();
            // The base clear runs first, so the view is rebuilt from the reset transformation.
            UpdateViewMatrix();
        }

        #region Activator

        public abstract class Activator : SceneNode<V>.Activator
        {
           
        }

        #endregion
    }
}
