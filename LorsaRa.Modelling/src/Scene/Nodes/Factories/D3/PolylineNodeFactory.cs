/*
 * Places clones of the template at even spacing along a 3D polyline, measured along the whole path
 * rather than per segment, starting Offset from the first point. Each clone is translated to its
 * point and combined with ItemRotation when that is set. Regenerate is triggered by changes to
 * Polyline or ItemRotation and by edits inside the polyline; cloning and deserialization register
 * the polyline for those edits.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using System;
using System.Collections.Generic;
using IMath = LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Modelling.Scene.Nodes.Factories.D3
{
    public class PolylineNodeFactory : Factories.PolylineNodeFactory<Vector3>
    {
        /// <summary>
        /// Exposes the polyline's points as a read-only sub-property of this factory.
        /// </summary>
        public static readonly IProperty PointsProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<PolylineNodeFactory>(nameof(Polyline)).
            SubProperty(IMath.Polyline.PointsProperty).Name(LorsaRa.Math.Properties.Resources.Points).ReadOnly().Value(false);
        private IMath.Polyline _polyline;

        public IMath.Polyline Polyline { get => _polyline; set => SetValue(nameof(Polyline), value, ref _polyline); }
        public override IEnumerable<IProperty> AvailableProperties => base.AvailableProperties.Concat(PointsProperty);

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(Polyline, nameof(Polyline), SerializationType.ReferenceType);
        }

        protected override void DoRegenerate()
        {
            if (Step <= 0 || Polyline.IsNull()) return;
            double step = Step;
            // Distance from the current segment's start to the next clone. It carries over between
            // segments, so the spacing continues across corners.
            double substep = Offset;
            SceneNodeCloningContext cloningContext = new SceneNodeCloningContext(false, false);
            for (int i = 0; i < Polyline.Points.Count - 1; i++)
            {
                Vector3 point1 = Polyline.Points[i];
                Vector3 direction = Polyline.Points[i + 1] - point1;
                // Zero-length segments have no direction and are skipped without using up any
                // distance.
                if (direction.IsZero) continue;
                Vector3 normalizedDirection = direction.Normalized;
                double length = direction.Norm;

                // A segment too short to hold the next copy only takes its length off the carried
                // distance.
                if (length <= substep)
                {
                    substep -= length;
                    continue;
                }
                while (substep < length)
                {
                    AddChild(CloneTemplate(cloningContext), point1 + normalizedDirection * substep, normalizedDirection);
                    substep += step;
                }
                // After the loop, substep is the first position past the segment's end, so this
                // equals substep - length: how far into the next segment the next clone falls.
                // Example: Step 2, Offset 0.5 and segments of 3 and 4 place clones at 0.5 and 2.5,
                // then at 1.5 and 3.5 on the second segment, every 2 along the path.
                substep = step - (length - (substep - step));
            }
        }

        protected override object DoClone(object context)
        {
            PolylineNodeFactory result = base.DoClone(context) as PolylineNodeFactory;
            // The clone takes the result of CloneOrDefault and registers it, so the clone's
            // OnSubChanged reacts to that polyline.
            result._polyline = _polyline.CloneOrDefault();
            result.RegisterSubChange(true, result._polyline, nameof(Polyline));
            return result;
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

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == nameof(Polyline) || propertyName == nameof(ItemRotation)) Regenerate();
        }

        protected override void OnSubChanged(object sender, EventArgs e, object data)
        {
            base.OnSubChanged(sender, e, data);
            if (sender == _polyline) Regenerate();
        }

        public abstract class Activator : PolylineNodeFactory<Vector3>.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                PolylineNodeFactory factory = item as PolylineNodeFactory;
                // Assigns the field directly rather than through the property setter, so loading
                // skips the DoOnPropertyChanged path that calls Regenerate.
                factory._polyline = data.GetPropertyValue(nameof(Polyline)) as IMath.Polyline;
                factory.RegisterSubChange(true, factory._polyline, nameof(Polyline));
            }
        }
    }
}
