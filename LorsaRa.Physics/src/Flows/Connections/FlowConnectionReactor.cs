using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Qualities;
using static LorsaRa.Common.Qualities.SI;
using LorsaRa.Common.XML;
using LorsaRa.Math.Functions;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Physics.Flows.Characteristics.Pressure;
using LorsaRa.Physics.Flows.Intervals;

namespace LorsaRa.Physics.Flows.Connections
{
    /// <summary>
    /// Flow connection reactor
    /// </summary>
    public class FlowConnectionReactor : ConnectionReactor
    {
        private IFlowProcessor[] _flowProcessors;

        /// <summary>
        /// Initializes a new instance of the FlowConnectionReactor class.
        /// </summary>
        /// <param name="flowProcessor">Flow processor</param>
        public FlowConnectionReactor(IFlowProcessor flowProcessor)
        {
            ValidationHelper.ValidateNonNullArgument(flowProcessor, "flowProcessor");

            // Even a single processor is stored as an array, so the rest of the class only handles
            // the array form.
            _flowProcessors = new IFlowProcessor[] { flowProcessor };
        }

        /// <summary>
        /// Initializes a new instance of the FlowConnectionReactor class.
        /// </summary>
        /// <param name="flowProcessors">Flow processors</param>
        public FlowConnectionReactor(IFlowProcessor[] flowProcessors)
        {
            // No null check is made here; a null array means the reactor passes flows through
            // unchanged.
            _flowProcessors = flowProcessors;
        }

        /// <summary>
        /// Initializes a new instance of the FlowConnectionReactor class.
        /// </summary>
        public FlowConnectionReactor()
        {
            _flowProcessors = null;
        }

        /// <summary>
        /// Flow processors
        /// </summary>
        public IFlowProcessor[] FlowProcessors { get { return _flowProcessors; } }


        /// <summary>
        /// Compute new VolumeFlow when the characteristic
        /// of the flowgenerator crosses the system function
        /// </summary>
        /// <param name="characteristic">Characteristic</param>
        /// <param name="requestedFlowMagnitude">RequestedFlow</param>
        /// <param name="externalPressureLoss">PressureLoss</param>
        /// <returns>New VolumeFlow</returns>
        public static double ComputeOperatingMagnitude(IVolumeFlowDependantCharacteristic characteristic,
            double requestedFlowMagnitude, double externalPressureLoss)
        {
            double operatingMagnitude = 0.0d;

            // A zero loss or a missing characteristic gives an operating flow of zero, not an
            // error.
            if (externalPressureLoss == 0.0d || characteristic == null)
                return operatingMagnitude;

            // Only this interval is searched for points where the curves cross.
            DoubleInterval interval = new DoubleInterval(0.0d, false, false);

            if (characteristic is VolumeFlowDependantGraphCharacteristic)
            {
                var c = characteristic as VolumeFlowDependantGraphCharacteristic;

                // Both inputs are converted from SI units into the graph's own axis units before
                // the curves are intersected, and the result is converted back afterwards.
                requestedFlowMagnitude = requestedFlowMagnitude.Convert<double>(Derived.CubicMeterPerSecond, c.XAxisQuality);
                externalPressureLoss = externalPressureLoss.Convert<double>(Derived.PascalDifference, c.YAxisQuality);

                // Only the first gradient curve of the characteristic is used.
                SplineInterpolation spline = (characteristic as VolumeFlowDependantGraphCharacteristic).VolumeFlowToPressureGradients.Items[0].Spline;

                QuadraticSplineInterpolation functionOfSystem = CreateSystemFunction(requestedFlowMagnitude, externalPressureLoss, 0.0d);

                // CreateSystemFunction returns null when the requested flow is zero; that case is
                // passed to Intersect as it is.
                IList<double> crossPoints = spline.Intersect(functionOfSystem, interval);

                if (crossPoints != null)
                {
                    // The first crossing is taken. When the list is empty the result is NaN, and
                    // NaN is returned unconverted.
                    operatingMagnitude = crossPoints.FirstOrDefault(double.NaN);

                    if (!double.IsNaN(operatingMagnitude)) { operatingMagnitude = operatingMagnitude.Convert<double>(c.XAxisQuality, Derived.CubicMeterPerSecond); }
                }
            }
            else
            {
                // Only graph characteristics are supported; any other type throws an exception.
                throw new NotImplementedException();
            }

            return operatingMagnitude;
        }

        /// <summary>
        /// Create a quadratic function of the system
        /// with x as output variable
        /// to intersect with a drive characteristic
        /// </summary>
        /// <param name="volumeFlow">VolumeFlow</param>
        /// <param name="pressureGradient">PressureGradient</param>
        /// <param name="zeroPressureVolumeFlow">VolumeFlow for no pressure</param>
        /// <returns>Quadratic interpolation of the system function</returns>
        public static QuadraticSplineInterpolation CreateSystemFunction(double volumeFlow, double pressureGradient, double zeroPressureVolumeFlow)
        {
            // Returns null when either value is zero, because the curve would not be defined.
            if (volumeFlow == 0.0d || pressureGradient == 0.0d)
                return null;

            double x0 = volumeFlow;
            double y0 = pressureGradient;

            // A quadratic through the point of zero pressure and the operating point. For example,
            // with an operating point of 2 and 100 and zero pressure at 0, the curve has the shape
            // 25·x².
            return new QuadraticSplineInterpolation(0.0d, new Vector2[]{
                    new Vector2(zeroPressureVolumeFlow, 0.0d),
                    new Vector2(x0, y0) });
        }

        /// <summary>
        /// Create a polynomial
        /// of the ideal pressure loss gradient through the system
        /// </summary>
        /// <param name="requestedFlowMagnitude">VolumeFlow</param>
        /// <param name="externPressureLoss">PressureLoss</param>
        /// <returns>Polynomial pressure loss gradient</returns>
        public static Polynomial CreatePressureLossGradientPolynomial(double requestedFlowMagnitude, double externPressureLoss)
        {
            double v = requestedFlowMagnitude;
            // Gives the coefficient k in p = k·v². For example, a loss of 200 at a flow of 2 gives
            // 50. A flow of zero divides by zero.
            double p = externPressureLoss / (v * v);

            return new Polynomial(new double[] { 0.0d, 0.0d, p });
        }

        /// <summary>
        /// Serialize the FlowConnectionReactor
        /// </summary>
        /// <param name="data">Serialization data</param>
        public override void Serialize(ISerializationData data)
        {
            // A null processor array is allowed, and the Activator later restores it with the
            // constructor that takes no arguments.
            data.AddArray(_flowProcessors, "FlowProcessors", true, SerializationType.Data);
        }

        /// <summary>
        /// Solve the flows
        /// </summary>
        /// <param name="inputsAndOutputs">Parts of connections</param>
        /// <param name="ownerValues">Owner values</param>
        /// <param name="context">Context</param>
        /// <returns>true if no errors occured</returns>
        public static bool Solve(List<ConnectionPath> inputsAndOutputs, Dictionary<IConnection, PropertyValue[]> ownerValues, string context)
        {
            ConnectionPath airInlet = inputsAndOutputs.FindAlongFlowTag(Flows.Helper.WaterFlowConditionTag);
            ConnectionPath airCoolingInlet = inputsAndOutputs.FindAlongFlowTag(Flows.Helper.WaterCoolingFlowConditionTag);
            ConnectionPath directEvaporationConditioner = inputsAndOutputs.FindAlongFlowTag(Flows.Helper.DirectEvaporationConditionTag);
            ConnectionPath airOutlet = inputsAndOutputs.FindAlongFlowTag(Flows.Helper.AirInletFlowConditionTag);
            ConnectionPath afterDependantProcess = inputsAndOutputs.FindAlongFlowTag(Flows.Helper.AirOutletFlowConditionTag);

            // Must be derived before solving, since it takes the tail of the path that follows the
            // connection whose dependents carry the air inlet tag.
            ConnectionPath afterDependant = GetConnectionsAfterDependand(afterDependantProcess);

            // Paths are solved in this order so that upstream water and evaporative flows are set
            // before the air paths that depend on them. Every path runs even after a failure, and
            // the overall result combines them all with AND.
            bool solved = true;

            if (airInlet != null) { solved &= DoSolve(airInlet, ownerValues, context); }//Main airflow
            if (airCoolingInlet != null) { solved &= DoSolve(airCoolingInlet, ownerValues, context); }//Water
            if (directEvaporationConditioner != null) { solved &= DoSolve(directEvaporationConditioner, ownerValues, context); }//Air from indirect evaporative cooling

            if (afterDependantProcess != null) { solved &= DoSolve(afterDependantProcess, ownerValues, context); }//Air from indirect evaporative cooling
            if (airOutlet != null) { solved &= DoSolve(airOutlet, ownerValues, context); }//main air flow into fresh air fan
            if (afterDependant != null) { solved &= DoSolve(afterDependant, ownerValues, context); }

            return solved;
        }


        /// <summary>
        /// Process flow
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="flowProcessors">Flow processors</param>
        /// <param name="flow">Flow to be processedf</param>
        /// <param name="context">Context</param>
        /// <param name="ownerValues">Owner values</param>
        /// <param name="processedFlow">Processed flow output</param>
        /// <returns>true if no error occured</returns>
        protected static bool ProcessFlow(IConnection connection, IFlowProcessor[] flowProcessors, Flow flow, string context, List<PropertyValue> ownerValues, ref Flow processedFlow)
        {
            bool returnValue = true;

            // Processors write into a clone while reading the flow that came in, so every
            // processor sees the same input.
            processedFlow = flow.Clone() as Flow;

            if (flowProcessors != null)
            {
                foreach (var processor in flowProcessors)
                {
                    try
                    {
                        // Processors run in array order against the same result. A later processor
                        // can overwrite what an earlier one wrote.
                        returnValue &= processor.ProcessFlow(connection, flow, processedFlow, ownerValues, context);
                    }
                    catch (Exception e)
                    {
                        ApplicationLog.Instance.AddException(e);
                        // An exception marks the result as failed, but the remaining processors
                        // still run.
                        returnValue = false;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Gets if input and output are compatible
        /// </summary>
        /// <param name="input">Input</param>
        /// <param name="output">Output</param>
        /// <returns>true</returns>
        protected override bool GetAreCompatible(IConnectionPort input, IConnectionPort output)
        {
            return true;
        }

        /// <summary>
        /// Clear data
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="context">Context</param>
        protected void ClearData(IConnection connection, string context)
        {
            ClearData(connection.Input, context);
            ClearData(connection.Output, context);
        }

        /// <summary>
        /// Clear data
        /// </summary>
        /// <param name="port">Port</param>
        /// <param name="context">Context</param>
        protected void ClearData(IConnectionPort port, string context)
        {
            // A null flow clears the port for this context only.
            port.SetFlow(null, context);
        }

        /// <summary>
        /// Do clone
        /// </summary>
        /// <returns>Clone</returns>
        protected override object DoClone()
        {
            var result = base.DoClone() as FlowConnectionReactor;

            // A shallow copy of the array, so the clone can hold a different set of processors
            // while the processor objects themselves are shared.
            if (_flowProcessors != null) result._flowProcessors = _flowProcessors.ToArray();

            return result;
        }

        /// <summary>
        /// Is port flow valid
        /// </summary>
        /// <param name="port">Port</param>
        /// <param name="context">Context</param>
        /// <returns>true if valid</returns>
        private static bool IsPortFlowValid(IConnectionPort port, string context)
        {
            var flow = port.GetFlow(context);
            var interval = port.GetValidFlow();

            // A missing flow or a port with no range counts as valid, so these cases are not
            // reported as errors.
            if (interval == null || flow == null) return true;

            return interval.Contains(flow);
        }

        /// <summary>
        /// Do the solving
        /// </summary>
        /// <param name="path">Connection Path</param>
        /// <param name="ownerValues">Owner values</param>
        /// <param name="context">Context</param>
        /// <returns>true if no error exists</returns>
        private static bool DoSolve(ConnectionPath path, Dictionary<IConnection, PropertyValue[]> ownerValues, string context)
        {
            List<PropertyValue> owners = new List<PropertyValue>();

            bool returnValue = true;

            foreach (var conn in path.Connections)
            {
                FlowConnectionReactor flowReactor = conn.FindReactor<FlowConnectionReactor>();

                if (flowReactor != null)
                {
                    // After the first failure, every later output on the path is cleared and not
                    // processed, so stale flows do not move downstream.
                    if (!returnValue) { conn.Output.SetFlow(null, context); continue; }

                    if (ownerValues == null)
                    {
                        returnValue &= DistributeFlow(conn, flowReactor._flowProcessors, null, context);
                    }
                    else
                    {
                        // The list is reused for each connection. ToArray takes a snapshot, and
                        // connections that produced no values keep their earlier entry.
                        owners.Clear();
                        returnValue &= DistributeFlow(conn, flowReactor._flowProcessors, owners, context);

                        if (owners.Count > 0)
                        {
                            ownerValues[conn] = owners.ToArray();
                        }
                    }
                }
            }

            return returnValue;
        }

        private static ConnectionPath GetConnectionsAfterDependand(ConnectionPath airOutlet)
        {
            if (airOutlet == null) return null;

            // IndexOf searches with the flag set to true. If the match is the last connection,
            // there is no tail to solve.
            int indexStart = airOutlet.Connections.IndexOf(c => c.Dependents != null && c.Dependents.Any(c2 => Helper.FlowConnectionTag(c2) == Flows.Helper.AirInletFlowConditionTag), true);

            if (indexStart < 0) return null;

            // Moves the start to the connection after the dependent one, so the dependent
            // connection itself is not solved twice.
            indexStart++;

            if (indexStart >= airOutlet.Connections.Length) return null;

            var input = airOutlet.Connections[indexStart].Input;
            var output = airOutlet.Output;
            var path = airOutlet.Connections.Skip(indexStart).ToArray();

            return new ConnectionPath(input, output, path);
        }

        /// <summary>
        /// Distribute flow to the next reactor
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="processors">Processors</param>
        /// <param name="ownerValues">Owner values</param>
        /// <param name="context">Context</param>
        /// <returns>true if no error occured</returns>
        private static bool DistributeFlow(IConnection connection, IFlowProcessor[] processors, List<PropertyValue> ownerValues, string context)
        {
            // A connection that is not connected fails, and its output is left untouched.
            bool retValue = connection.IsConnected;

            if (retValue)
            {
                var input = connection.Input;
                var output = connection.Output;

                var flow = input.GetFlow(context);
                Flow processedFlow = null;

                // An invalid or missing input flow is not an error: the output is set to null and
                // the result stays true.
                if (flow != null && IsPortFlowValid(input, context))
                {
                    retValue &= ProcessFlow(connection, processors, flow, context, ownerValues, ref processedFlow);

                    // A failed processing step clears the output, so a partly processed flow is
                    // never published.
                    if (!retValue) processedFlow = null;
                }

                output.SetFlow(processedFlow, context);
            }

            return retValue;
        }

        /// <summary>
        /// Activator to create instances of FlowConnectionReactor
        /// </summary>
        public class Activator : IObjectActivator
        {
            /// <summary>
            /// Can fill properties
            /// </summary>
            public bool CanFillProperties { get { return false; } }

            /// <summary>
            /// Create the instance
            /// </summary>
            /// <param name="data">Deserialization data</param>
            /// <returns>New instance of FlowConnectionReactor</returns>
            public object CreateObject(IDeserializationData data)
            {
                var flowProcessors = data.GetPropertyValue<IFlowProcessor[]>("FlowProcessors", null);

                // A missing array gives a reactor without processors, so flows pass through it
                // unchanged.
                if (flowProcessors != null) return new FlowConnectionReactor(flowProcessors);
                else return new FlowConnectionReactor();
            }

            /// <summary>
            /// Fill the properties of the instance
            /// </summary>
            /// <param name="data">Deserialization data</param>
            /// <param name="item">Instance of FlowConnectionReactor</param>
            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotImplementedException();
            }
        }
    }
}
