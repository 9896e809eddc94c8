/*
 * Manages a 3D scene. It builds hidden snap-line rays that extend the edges of snap-data nodes
 * lying in the working plane, and supplies the 3D bounding volume hierarchy used for node lookups.
 */
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.D3
{
    public class SceneManager : global::LorsaRa.Modelling.Scene.SceneManager<Vector3>
    {
        public void GenerateSnapLines(CurveMaterial<Vector3> material, System.Predicate<ISceneNode<Vector3>> predicate, Vector3 workingPlaneNormal, double workingPlaneD)
        {
            // Snap lines from an earlier call are removed first, so repeated calls do not pile up
            // rays.
            RemoveAllSnapLines();
            // The snapshot taken by `ToArray` is required because the loop adds entries to
            // `SnapData`, which would break a live enumeration of the dictionary.
            foreach (KeyValuePair<ISceneNode<Vector3>, SnapData<Vector3>> snapDatum in SnapData.ToArray())
            {
                // A null predicate accepts every node.
                if (predicate != null && !predicate(snapDatum.Key))
                {
                    continue;
                }
                ITransformation<Vector3, double> globalTransformation = snapDatum.Key.GlobalTransformation;
                foreach (PointTuple<Vector3> edge in snapDatum.Value.Edges)
                {
                    Vector3 point = edge.Point1;
                    Vector3 point2 = edge.Point2;
                    if (globalTransformation != null)
                    {
                        globalTransformation.TransformPoint(ref point);
                        globalTransformation.TransformPoint(ref point2);
                    }
                    // An edge qualifies only if both world-space endpoints test as `Intersects`
                    // against the plane given by the normal and D, within a tolerance of 1e-12.
                    if (global::LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane.Intersection(workingPlaneNormal, workingPlaneD, point, 1e-12) == PlaneIntersection.Intersects && global::LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane.Intersection(workingPlaneNormal, workingPlaneD, point2, 1e-12) == PlaneIntersection.Intersects)
                    {
                        Vector3 direction = point2 - point;
                        direction.Normalize();
                        // Two rays extend the edge past both of its ends. For example, edge
                        // (0,0,0)-(2,0,0) gives a ray from (2,0,0) along +X and one from (0,0,0)
                        // along -X.
                        Line geometry = new Line(point2, direction, true, LineTypes.Ray);
                        var geometryNode = geometry.Node3D(material);
                        // Each ray is flagged as a snap line and hidden, registered as a root snap
                        // node without invalidation, and given its own snap data.
                        geometryNode.SetValueFast(global::LorsaRa.Modelling.Scene.Nodes.Helper.IsSnapLineProperty, true);
                        geometryNode.IsVisible = false;
                        Root.Children.Add(geometryNode);
                        AddRootSnapNodeWithoutInvalidation(geometryNode);
                        SnapData<Vector3> value = new SnapData<Vector3>();
                        geometry.AddSnapData(value);
                        SnapData[geometryNode] = value;
                        Line geometry2 = new Line(point, direction.Negated, true, LineTypes.Ray);
                        geometryNode = geometry2.Node3D(material);
                        geometryNode.SetValueFast(global::LorsaRa.Modelling.Scene.Nodes.Helper.IsSnapLineProperty, true);
                        geometryNode.IsVisible = false;
                        Root.Children.Add(geometryNode);
                        value = new SnapData<Vector3>();
                        geometry2.AddSnapData(value);
                        SnapData[geometryNode] = value;
                        AddRootSnapNodeWithoutInvalidation(geometryNode);
                    }
                }
            }
        }

        protected override BoundingVolumeHierarchy<ISceneNode<Vector3>, Vector3> CreateBoundingVolumeHierarchy(IList<ISceneNode<Vector3>> nodes, IList<PointTuple<Vector3>> boundingBoxes)
        {
            return new BoundingVolumeHierarchy<ISceneNode<Vector3>>(nodes, boundingBoxes);
        }
    }
}
