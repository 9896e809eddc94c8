/*
 * Holds a port's placement as position, direction and up vectors in a generic vector space, plus a
 * flag for whether the port may spin around its direction. Each vector setter compares with
 * VectorEqual and raises a change notification only when the value really differs. Transform
 * pushes all three vectors through one transformation. Clone copies the values without the
 * listeners, and Serialize together with the nested Activator round-trips the four stored values.
 */
using System;
using LorsaRa.Common.Events;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Common.XML;

namespace LorsaRa.Products
{
   public class PortOrientation<V> : NotifyPropertyChangeSimple, ITransformable<V>, ICloneable, ISerializable
               where V : struct, IVector<V, double>
   {
      V _position, _direction, _up;
      bool _canRotateAroundDirection;

      /// <summary>
      /// Up is left at default(V) and rotation around the direction is allowed. The Activator uses
      /// the same defaults when Up or the flag is missing from stored data.
      /// </summary>
      public PortOrientation(V position, V direction)
      {
         _position = position;
         _direction = direction;
         _canRotateAroundDirection = true;
      }
      public PortOrientation(V position, V direction, V up, bool canRotateAroundDirection = true)
      {
         _position = position;
         _direction = direction;
         _up = up;
         _canRotateAroundDirection = canRotateAroundDirection;
      }

      public V Position
      {
         get { return _position; }
         set
         {
            // An equal vector returns early, so assigning an unchanged value raises no
            // PropertyChanged.
            if (Math.LinearAlgebra.Helper.VectorEqual(value, _position))
               return;
            _position = value;
            OnPropertyChanged("Position");
         }
      }

      public V Direction
      {
         get { return _direction; }
         set
         {
            if (Math.LinearAlgebra.Helper.VectorEqual(value, _direction))
               return;
            _direction = value;
            OnPropertyChanged("Direction");
         }
      }

      public V Up
      {
         get { return _up; }
         set
         {
            if (Math.LinearAlgebra.Helper.VectorEqual(value, _up))
               return;
            _up = value;
            OnPropertyChanged("Up");
         }
      }

      public bool CanRotateAroundDirection
      {
         get { return _canRotateAroundDirection; }
         // The inequality test is passed as SetValue's changed flag.
         set { SetValue(nameof(CanRotateAroundDirection), _canRotateAroundDirection != value, value, ref _canRotateAroundDirection); }
      }

      /// <summary>
      /// Direction and Up go through TransformVector, while Position goes through TransformPoint.
      /// Each assignment passes through its setter, so one call can raise up to three
      /// notifications, in the order Direction, Up, Position.
      /// </summary>
      public void Transform(ITransformation<V, double> transformation)
      {
         Direction = transformation.TransformVector(_direction);
         Up = transformation.TransformVector(_up);
         Position = transformation.TransformPoint(_position);
      }

      public object Clone()
      {
         // MemberwiseClone copies the vectors and the flag. ClearPropertyChanged then detaches the
         // copied subscriptions, so changing the clone does not notify the original's listeners.
         var result = MemberwiseClone() as PortOrientation<V>;
         result.ClearPropertyChanged();
         return result;
      }

      public void Serialize(ISerializationData data)
      {
         data.AddValueType(_position, "Position");
         data.AddValueType(_direction, "Direction");
         data.AddValueType(_up, "Up");
         data.AddValueType(CanRotateAroundDirection, nameof(CanRotateAroundDirection));
      }

      public class Activator : IObjectActivator
      {
         /// <summary>
         /// Returns false because all state is passed through the constructor in CreateObject,
         /// which is why FillProperties is empty.
         /// </summary>
         public bool CanFillProperties
         {
            get { return false; }
         }

         public object CreateObject(IDeserializationData data)
         {
            // Position and Direction are required casts. Up falls back to default(V) and the flag
            // to true, so data written without those entries still loads.
            V position = (V)data.GetPropertyValue("Position");
            V direction = (V)data.GetPropertyValue("Direction");
            V up = data.GetPropertyValue<V>("Up", default(V));
            bool canRotateAroundDirection = data.GetPropertyValue<bool>(nameof(CanRotateAroundDirection), true);

            return new PortOrientation<V>(position, direction, up, canRotateAroundDirection);
         }

         public void FillProperties(IDeserializationData data, object item)
         {
         }
      }
   }
}
