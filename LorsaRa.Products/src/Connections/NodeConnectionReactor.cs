/*
 * Base for reactors that keep connected products' scene nodes aligned by calling the subclass's
 * DoWork(firstPort, secondPort), which moves the second port's product to match the first. On a
 * port change the subclass's NeedsToUpdateNodes decides whether nodes follow. An input change
 * moves the output side, and an output change moves the input side. When a connection becomes
 * connected, the output side moves if its whole upstream chain can be transformed, otherwise the
 * input side if its downstream chain can.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Events;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Products.Connections
{
    /// <summary>
    /// Reactor for transformation connections
    /// </summary>
    public abstract class NodeConnectionReactor : ConnectionReactor
    {
        /// <summary>
        /// Set by DoWork implementations only around their own transforms and reset to null
        /// afterwards; while set, output-side changes whose connection input belongs to this
        /// product are ignored.
        /// </summary>
        private Product _skipProductPortChange = null;
        protected abstract bool DoWork(IConnectionPort firstPort, IConnectionPort secondPort);

        protected override bool ProcessPortChange(IConnection connection, bool input, EventArgs e)
        {
            // The base result is ANDed with DoWork, so a failed alignment makes the port change
            // report false.
            bool result = base.ProcessPortChange(connection, input, e);

            
            if (NeedsToUpdateNodes(e))
            {
                if(input)
                {
                    // we need to change output - connection is transformed
                     result &= DoWork(connection.Input, connection.Output);                    
                }
                else
                {
                    // we need to change input - the first port will be change of regionX
                    if(_skipProductPortChange == null || connection.Input.Owner != _skipProductPortChange)
                    {
                        result &= DoWork(connection.Output, connection.Input);
                    }
                }
            }

            return result;
        }

        protected override bool ProcessIsConnectedChange(IConnection connection)
        {
            bool result = base.ProcessIsConnectedChange(connection);

            // On connect, results are ORed instead, so the connection counts as handled if either
            // the base or DoWork succeeds.
            if (connection.IsConnected)
            {
                // The output side is preferred; the input side moves only when the output chain
                // cannot be transformed.
                if(CanTransformPortOutput(connection.Output))
                {
                    result |= DoWork(connection.Input, connection.Output);
                }
                else if(CanTransformPortInput(connection.Input))
                {
                    result |= DoWork(connection.Output, connection.Input);
                }
            }


            return result;
        }

        /// <summary>
        /// Any port pair is accepted as compatible.
        /// </summary>
        protected override bool GetAreCompatible(IConnectionPort input, IConnectionPort output)
        {
            return true;
        }

        protected abstract bool NeedsToUpdateNodes(EventArgs e);

        /// <summary>
        /// A port is transformable only if CanBeTransformed holds for it and for every port
        /// upstream through its input connections, checked recursively.
        /// </summary>
        private static bool CanTransformPortOutput(IConnectionPort port)
        {
            if(!port.CanBeTransformed())
            {
                return false;
            }
            IEnumerable<IConnection> inputConnections = port.InputConnections;
            if (!inputConnections.IsNullOrEmpty())
            {
                foreach (IConnection input in inputConnections)
                {
                    if (!CanTransformPortOutput(input.Output))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Mirror of CanTransformPortOutput that walks downstream through output connections.
        /// </summary>
        private static bool CanTransformPortInput(IConnectionPort port)
        {
            if (!port.CanBeTransformed())
            {
                return false;
            }
            IEnumerable<IConnection> outputConnections = port.OutputConnections;
            if (!outputConnections.IsNullOrEmpty())
            {
                foreach (IConnection output in outputConnections)
                {
                    if (!CanTransformPortInput(output.Input))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        protected Product SkipProductPortChange { get => _skipProductPortChange; set => _skipProductPortChange = value; }

    }
}
