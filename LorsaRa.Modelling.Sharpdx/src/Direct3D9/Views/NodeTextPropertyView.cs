/*
 * Abstract base for scene node views that draw a text, which subclasses supply through TextValue.
 * The text and the resolved material are computed lazily and cached. InvalidateText and
 * InvalidateActualMaterial clear those caches and mark the geometry views for update;
 * InvalidateActualMaterial also forces a scene redraw. Highlight, selection and material changes
 * all lead to re-resolving the material.
 */
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Views
{
    public abstract class NodeTextPropertyView<V> : Scene.Views.SceneNodeViewBase<V>
        where V : struct, IVector<V, double>
    {
        private string _text;
        private Size2 _size;
        private TextMaterial<V> _material;
        private TextMaterial<V> _actualMaterial;

        public NodeTextPropertyView(ISceneNode<V> sceneNode, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer, TextMaterial<V> material)
            : base(sceneNode, sceneNodeViewer, sceneViewer)
        {
            // The setter calls the virtual OnMaterialChanged, so an override runs before a derived
            // constructor body; the material is then resolved eagerly.
            Material = material;
            _actualMaterial = Scene.Materials.Helper.GetActualMaterial(this, material);
        }

        protected abstract string TextValue
        {
            get;
        }

        public string Text
        {
            get
            {
                // Null means not yet computed, so a TextValue that returns null is asked for again
                // on every read.
                if (_text == null)
                {
                    _text = TextValue;
                }
                return _text;
            }
        }

        public Size2 Size
        {
            get
            {
                return _size;
            }
            private set
            {
                _size = value;
            }
        }

        public TextMaterial<V> Material
        {
            get
            {
                return _material;
            }
            set
            {
                // Setting the current material again does nothing, so no invalidation or redraw
                // happens.
                if (value == _material)
                {
                    return;
                }

                var oldValue = _material;
                _material = value;
                OnMaterialChanged(oldValue, value);
            }
        }

        public TextMaterial<V> ActualMaterial
        {
            get
            {
                if (_actualMaterial == null)
                {
                    // Resolution takes the view itself as input, and highlight and selection
                    // changes clear it, so it is resolved again on the next read.
                    _actualMaterial = Scene.Materials.Helper.GetActualMaterial(this, Material);
                }
                return _actualMaterial;
            }
            private set
            {
                if (value == _actualMaterial)
                {
                    return;
                }

                //InvalidateGeometry must be called before calling SceneViewer.ForceRedraw(), otherwise it won't drawn until next redrawing call.
                InvalidateGeometryViews();
                _actualMaterial = value;
            }
        }

        #region ========== public methods ========================

        public override void Dispose()
        {
            base.Dispose();
            // Clearing the resolved material also invalidates the geometry views if one was
            // cached.
            ActualMaterial = null;
        }
        #endregion ------------------------------------------------------

        #region ========== protected methods ========================

        protected override void OnIsHighlightedChanged()
        {
            base.OnIsHighlightedChanged();
            InvalidateActualMaterial();
        }

        protected override void OnIsSelectedChanged()
        {
            base.OnIsSelectedChanged();
            InvalidateActualMaterial();
        }

        protected void InvalidateActualMaterial()
        {
            // The next ActualMaterial read resolves it again from Material.
            ActualMaterial = null;
            SceneViewer.ForceRedraw();
        }

        protected virtual void OnMaterialChanged(TextMaterial<V> oldValue, TextMaterial<V> newValue)
        {
            InvalidateActualMaterial();
        }


        protected void InvalidateText()
        {
            _text = null;
            // Unlike InvalidateActualMaterial, this forces no scene redraw.
            InvalidateGeometryViews(false);
        }
        #endregion ------------------------------------------------------
    }
}
