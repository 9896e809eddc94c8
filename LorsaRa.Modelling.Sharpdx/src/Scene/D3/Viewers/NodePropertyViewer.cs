/*
 * Creates text views that display a string computed from a scene node. The constructor stores a
 * text material, a getter that turns a node into a string, and an optional observed property name.
 * IsCompatible accepts every node, and DoCreateView hands the three stored values, the node and
 * the owning scene viewer to a new NodeDynamicPropertyView. The values cannot be replaced after
 * construction, so all views made by one instance share the same getter, material and property
 * name.
 */
using System;
using LorsaRa.Modelling.Scene.Materials.D3;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Scene.D3.Views;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;
using LorsaRa.Common;

namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers
{
    /// <summary>
    /// Визуализатор свойства узла.
    /// </summary>
    public class NodePropertyViewer : SceneNodeViewer<Vector3>
    {
        private TextMaterial _material;

        private Func<ISceneNode<Vector3>, string> _valueGetter;
        
        private string _observedPropertyName;

        public NodePropertyViewer(TextMaterial material,
            Func<ISceneNode<Vector3>, string> valueGetter, 
            string observedPropertyName=null)
        {
            // Only the getter is validated; material may be null, and observedPropertyName is null
            // when the caller omits it.
            ValidationHelper.ValidateNonNullArgument(valueGetter, "valueGetter");

            this._valueGetter = valueGetter;
            this._observedPropertyName = observedPropertyName;
            this._material = material;
        }

        /// <summary>
        /// Материал.
        /// </summary>
        public TextMaterial Material
        {
            get { return _material; }
        }

        /// <summary>
        /// Получатель значения свойства.
        /// </summary>
        public Func<ISceneNode<Vector3>, string> ValueGetter
        {
            get { return _valueGetter; } 
        }

        /// <summary>
        /// Отслеживаемое свойство с.
        /// </summary>
        public string ObservedPropertyName
        {
            get { return _observedPropertyName; }
        }

        /// <summary>
        /// Проверить совместимость с узлом сцены.
        /// </summary>
        /// <param name="sceneNode">Проверяемый узел.</param>
        /// <returns>true - если компоновка действительна. Иначе - false.</returns>
        public override bool IsCompatible(ISceneNode<Vector3> sceneNode)
        {
            // Every node is accepted, because what is shown is decided entirely by the getter, not
            // by the node's type.
            return true;
        }

        /// <summary>
        /// Создать соответствующий визуализатору вид узла.
        /// </summary>
        /// <param name="node">Узел.</param>
        /// <param name="sceneViewer">Владелец визуализатора.</param>
        protected override ISceneNodeView<Vector3> DoCreateView(
            ISceneNode<Vector3> node, ISceneViewer<Vector3> sceneViewer)
        {
            // A fresh view is created on each call, and all of them receive the same getter,
            // material and property name.
            return new NodeDynamicPropertyView<Vector3>(node, this, 
                sceneViewer, _material, _valueGetter, _observedPropertyName);
        }
    }
}
