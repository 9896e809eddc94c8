/*
 * Provides a graph page that holds a single spline-set graph relating air velocity to pressure
 * loss, with lookups in both directions.
 */
using System.Collections.Generic;

using LorsaRa.Math.Functions.Interpolations;

namespace LorsaRa.Physics.Flows.Characteristics.Recuperation
{
    public class PressureLoss : GraphPage
    {
        public PressureLoss()
        {
            // Graph casts SingleItem back to this type, so it returns null if SingleItem is later
            // replaced by another kind of item.
            SingleItem = new SplineSetsWithAxesPressureLosses();
        }

        public SplineSetsWithAxesPressureLosses Graph
        {
            get { return SingleItem as SplineSetsWithAxesPressureLosses; }
        }

        public static IList<PressureLoss> PressureLossGraphPageList
        {
            get { return null; }
        }

        public class SplineSetsWithAxesPressureLosses : LorsaRa.Math.Functions.Interpolations.PlacedSplineSetsWithAxes
        {
            public static object AirVelocityKey = "AirVelocity";
            public static object PressureLossKey = "PressureLoss";
            public static object MonitoredFunctionKey = "MonitoredFunction";

            public SplineSetsWithAxesPressureLosses()
            {
                XAxes[AirVelocityKey] = null;
                YAxes[PressureLossKey] = null;

                SplineSets[MonitoredFunctionKey] = null;
            }

            public double? GetPressureLoss(double airVelocity)
            {
                try
                {
                    // Evaluate is called twice, once for the null check and once for the value.
                    // The first element of the result is returned, and any exception yields null.
                    return Evaluate(PressureLossKey, AirVelocityKey, airVelocity, MonitoredFunctionKey) == null ? null : (double?)Evaluate(PressureLossKey, AirVelocityKey, airVelocity, MonitoredFunctionKey)[0];
                }
                catch
                {
                    return null;
                }
            }

            public double? GetAirVelocity(double pressureLoss)
            {
                try
                {
                    // Reads the same spline set the other way, from pressure loss back to air
                    // velocity, with the same handling of null results and exceptions.
                    return Evaluate(AirVelocityKey, PressureLossKey, pressureLoss, MonitoredFunctionKey) == null ? null : (double?)Evaluate(AirVelocityKey, PressureLossKey, pressureLoss, MonitoredFunctionKey)[0];
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
