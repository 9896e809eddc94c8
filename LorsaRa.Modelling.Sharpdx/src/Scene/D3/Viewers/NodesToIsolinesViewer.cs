/*
 * Creates isoline views that combine many scene nodes into curves. The constructor stores a curve
 * material, a getter that maps a node to a number, a predicate that selects child nodes, the iso
 * levels and an observed property name. IsCompatible accepts any node, and DoCreateView passes the
 * material, getter, predicate and levels to a new NodesToIsolinesView along with this viewer and
 * the scene viewer.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Scene.D3.Views;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;

namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers
{
    /// <summary>
    /// Визуализатор по набору изокриических для множества узлов.
    /// </summary>
    public class NodesToIsolinesViewer : GeometryNodeViewer<IGeometry<Vector3>, Vector3>
    {
        public NodesToIsolinesViewer(CurveMaterial<Vector3> material,
                                     string observedPropertyName,
                                     Func<ISceneNode<Vector3>, double> valueGetter,
                                     Predicate<ISceneNode<Vector3>> childPredicate,
                                     params double[] isoValues)
        {
            // Predicate and getter are required; material, property name and iso levels are not
            // checked, and isoValues is an empty array when the caller lists no levels.
            ValidationHelper.ValidateNonNullArgument(childPredicate, "childPredicate");
            ValidationHelper.ValidateNonNullArgument(valueGetter, "valueGetter");
            ChildPredicate = childPredicate;
            ObservedPropertyName = observedPropertyName;
            ValueGetter = valueGetter;
            IsoValues = isoValues;
            this.Material = material;
        }

        public string ObservedPropertyName { get; private set; }

        public Func<ISceneNode<Vector3>, double> ValueGetter { get; private set; }

        public Predicate<ISceneNode<Vector3>> ChildPredicate { get; private set; }

        public CurveMaterial<Vector3> Material { get; private set; }

        public double[] IsoValues { get; private set; }


        #region IGeometryNodeViewer Members

        /// <summary>
        /// Совместимо ли с узлом.
        /// </summary>
        public override bool IsCompatible(ISceneNode<Vector3> sceneNode)
        {
            // Any node is accepted here; the choice of which children contribute is left to
            // ChildPredicate, which is handed to the view.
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
            // Each call builds a new view; all views of this viewer share the same getter,
            // predicate, material and level array instance.
            return new NodesToIsolinesView(node, Material, ValueGetter, ChildPredicate, IsoValues, this, sceneViewer);
        }

        #endregion
    }
}
