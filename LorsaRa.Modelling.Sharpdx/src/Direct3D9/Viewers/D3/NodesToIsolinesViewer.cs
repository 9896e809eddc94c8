/*
 * Abstract base for viewers that turn a set of scene nodes into isolines drawn with a curve
 * material. It stores what a subclass needs: a getter mapping a list of nodes to a list of values,
 * the iso levels to trace, and an observed property name. A node qualifies only when it is
 * non-null, enabled in the structure and visible in it.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using static LorsaRa.Common.ValidationHelper;
using System.Diagnostics.CodeAnalysis;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D3
{
    public abstract class NodesToIsolinesViewer : GeometryNodeViewer<Vector3>
    {
        public NodesToIsolinesViewer(CurveMaterial<Vector3> material, string observedPropertyName,
            Func<IList<ISceneNode<Vector3>>, IList<double>> valueGetter, params double[] isoValues)
        {
            valueGetter.ValidateNonNullArgument(nameof(valueGetter));

            ObservedPropertyName = observedPropertyName;
            ValueGetter = valueGetter;
            IsoValues = isoValues;
            Material = material;
        }

		#region Properties

        public string ObservedPropertyName { get; private set; }

        public Func<IList<ISceneNode<Vector3>>, IList<double>> ValueGetter { get; private set; }

		public CurveMaterial<Vector3> Material { get; private set; }

        /// <summary>
        /// Because this is taken as params, a call that lists no levels gives an empty array.
        /// </summary>
        public double[] IsoValues { get; private set; }

		#endregion

		#region Methods

        public override bool IsCompatible(ISceneNode<Vector3> sceneNode)
			=> sceneNode != null && sceneNode.IsEnabledInStructure && sceneNode.IsVisibleInStructure();

		#endregion
    }
}
