/*
 * Narrows the base viewer's compatibility test so that a node must also implement
 * IGeometryNode<V>, on top of the base checks that it is non-null, enabled and visible in the
 * structure.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Views;
using System.Diagnostics.CodeAnalysis;

namespace LorsaRa.Modelling.Scene.Viewers
{
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords")]
	public abstract class GeometryNodeViewer<V> : SceneNodeViewer<V> where V : struct, IVector<V, double>
	{
		public GeometryNodeViewer() : base()
		{

		}

		public override bool IsCompatible(ISceneNode<V> sceneNode)
		{
			return	base.IsCompatible(sceneNode)	&&
					(sceneNode is IGeometryNode<V>)	;
		}
	}
}
