/*
 * Places clones of the template along an ellipse in the XZ plane (y = 0), with Width and Height as
 * its two diameters. The angle steps from StartAngle to EndAngle by Step. Each clone gets a
 * translation to its point, combined with ItemRotation when that is set.
 */
using LorsaRa.Common;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using System;

namespace LorsaRa.Modelling.Scene.Nodes.Factories.D3
{
    public class EllipseBorderNodeFactory : Factories.EllipseBorderNodeFactory<Vector3>
    {
        protected override void DoRegenerate()
        {
            // Non-positive sizes or step, or a reversed angle range, produce no clones.
            if (Width <= 0 || Height <= 0 || Step <= 0 || StartAngle > EndAngle) return;

            double R1 = Width / 2.0;
            double R2 = Height / 2.0;
            // Holds the normalized start angle. The loop stops when a stepped angle normalizes
            // back onto it, so a whole-turn range does not place a second clone on the first one's
            // point.
            double normalizedEnd = AngleHelper.Normalize(StartAngle);
            double angle = StartAngle;
            SceneNodeCloningContext context = new SceneNodeCloningContext(false, false);
            // The 1E-9 slack keeps EndAngle itself in range despite rounding from adding Step
            // repeatedly.
            while (angle <= EndAngle + 1E-9)
            {
                double x = Ellipse<Vector3>.PositionX1(R1, System.Math.Cos(angle));
                double z = Ellipse<Vector3>.PositionX2(R2, System.Math.Sin(angle));
                Vector3 position = new Vector3(x, 0, z);
                AddChild(CloneTemplate(context), position, position.Normalized);
                angle += Step;
                if (DoubleHelper.Equal(AngleHelper.Normalize(angle + 1E-12), normalizedEnd, 1E-9)) break;
            }
        }

        protected virtual void AddChild(ISceneNode<Vector3> child, Vector3 position, Vector3 normalizedDirection)
        {
            MatrixD3 transform = MatrixD3.Translation(position);
            if (ItemRotation != null)
                child.Transformation = ItemRotation.Append(transform);
            else
                child.Transformation = transform;
            Children.Add(child);
        }

        public new class Activator : Factories.EllipseBorderNodeFactory<Vector3>.Activator
        {
            public override object CreateObject(Common.XML.IDeserializationData data) => new EllipseBorderNodeFactory();
        }
    }
}
