/*
 * Describes a connection between two ports: it holds the input and output port data, lists them as
 * its settable properties, writes and reads them by reference, and deep-copies them on clone. Both
 * the deserialization activator and DoClone set the port fields directly and then call
 * RegisterSubChange for each port, so nested changes in a port reach this object without raising a
 * property change for the assignment itself. Processors is empty here and is meant to be
 * overridden.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;

using LorsaRa.Math.Connections;
using LorsaRa.Math.LinearAlgebra.Geometry;

using LorsaRa.Physics.Flows.Intervals;

using LorsaRa.Products;
using LorsaRa.Products.Specifications.Flows;

namespace LorsaRa.Products.Specifications
{


    public class ConnectionData : NotifyPropertyChange, IHaveAvailableProperties, ISerializable
    {

        #region NestedTypes

        public class Activator : IObjectActivator
        {

            #region Properties

            public bool CanFillProperties
            { get { return true; } }

            #endregion

            #region Methods

            /// <summary>
            /// Returns an empty instance; the port data is filled in afterwards by FillProperties.
            /// </summary>
            public virtual object CreateObject(IDeserializationData data)
            {
                return new ConnectionData();
            }

            public virtual void FillProperties(IDeserializationData data, object item)
            {
                ConnectionData connectionData = item as ConnectionData;

                // The fields are set directly rather than through the setters, so loading raises
                // no change notifications; the `as` cast gives null when the value is absent or is
                // not a PortData.
                connectionData._inputPortData = data.GetPropertyValue(nameof(InputPortData)) as PortData;
                connectionData._outputPortData = data.GetPropertyValue(nameof(OutputPortData)) as PortData;

                connectionData.RegisterSubChange(true, connectionData.InputPortData, nameof(InputPortData)); 
                connectionData.RegisterSubChange(true, connectionData.OutputPortData, nameof(OutputPortData));
            }

            #endregion

        }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the shared property descriptors once per type; Processors is defined read-only
        /// and is not listed in AvailableProperties.
        /// </summary>
        static ConnectionData()
        {
            InputPortDataProperty = Common.PropertyDefinitions.Helper.PropertyOf<ConnectionData>(nameof(InputPortData), false, false, null, null);
            OutputPortDataProperty = Common.PropertyDefinitions.Helper.PropertyOf<ConnectionData>(nameof(OutputPortData), false, false, null, null);
            ProcessorsProperty = Common.PropertyDefinitions.Helper.PropertyOfReadOnly<ConnectionData>(nameof(Processors), null, null);
        }
        #endregion

        #region Fields

        public static readonly IProperty InputPortDataProperty;
        public static readonly IProperty OutputPortDataProperty;
        public static readonly IProperty ProcessorsProperty;

        private PortData _inputPortData;
        private PortData _outputPortData;

        #endregion

        #region Properties

        public virtual IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return InputPortDataProperty;
                yield return OutputPortDataProperty;
            }
        }


        public PortData InputPortData
        {
            get { return _inputPortData; }
            // The changed flag is a reference comparison, so assigning the same PortData instance
            // again is not reported as a change.
            set { SetValue(nameof(InputPortData), value != _inputPortData, value, ref _inputPortData); }
        }

        public PortData OutputPortData
        {
            get { return _outputPortData; }
            set { SetValue(nameof(OutputPortData), value != _outputPortData, value, ref _outputPortData); }
        }

        public virtual IEnumerable<Physics.Flows.Connections.IFlowProcessor> Processors
        { get { return Enumerable.Empty<Physics.Flows.Connections.IFlowProcessor>(); } }

        #endregion

        #region Methods

        /// <summary>
        /// Writes each port under the same name the Activator reads back, so the two must stay in
        /// step.
        /// </summary>
        public virtual void Serialize(ISerializationData data)
        {
            data.AddReferenceType(_inputPortData, nameof(InputPortData));
            data.AddReferenceType(_outputPortData, nameof(OutputPortData));
        }

        /// <summary>
        /// The port data is cloned so the copy does not share PortData instances with the original,
        /// and each copy is then registered on the clone itself. A null port is left as
        /// base.DoClone produced it.
        /// </summary>
        protected override object DoClone(Object context)
        {
            ConnectionData cd = base.DoClone(context) as ConnectionData;

            if (InputPortData != null)
            {
                cd._inputPortData = InputPortData.Clone() as PortData;
                cd.RegisterSubChange(true, cd.InputPortData, nameof(InputPortData));
            }

            if (OutputPortData != null)
            {
                cd._outputPortData = OutputPortData.Clone() as PortData;
                cd.RegisterSubChange(true, cd.OutputPortData, nameof(OutputPortData));
            }

            return cd;
        }

        #endregion
    }
}
