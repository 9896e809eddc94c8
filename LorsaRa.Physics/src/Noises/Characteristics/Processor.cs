using LorsaRa.Common.Connections;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Physics.Flows;
using LorsaRa.Physics.Flows.Connections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Physics.Noises.Characteristics
{
    /// <summary>
    /// Represents the flow processor for the noise characteristic.
    /// </summary>
    public class Processor : IFlowProcessor
    {
        #region Nested types

        /// <summary>
        /// Represents the <see cref="IObjectActivator"/> for the <see cref="Processor"/>.
        /// </summary>
        public class Activator : IObjectActivator
        {
            #region IObjectActivator

            /// <summary>
            /// Gets the <see cref="bool"/> value which indicates whether the object can be initialized by using
            /// <see cref="FillProperties(IDeserializationData, object)"/> method.
            /// </summary>
            public bool CanFillProperties => false;

            /// <summary>
            /// Creates a new <see cref="object"/> which needs to be returned by
            /// <see cref="IXMLSerializer.Deserialize(Stream)"/> method.
            /// </summary>
            /// <param name="data">Data which are provided for a new <see cref="object"/> to be created.</param>
            /// <returns>The new <see cref="object"/> object.</returns>
            public object CreateObject(IDeserializationData data)
            {
                return new Processor(data.GetPropertyValue<ICharacteristic>("Characteristic", null));
            }

            /// <summary>
            /// Fills the properties value into a given <see cref="object"/>, which was created by using
            /// <see cref="CreateObject(IDeserializationData)"/>.
            /// </summary>
            /// <param name="data">Data which are provided for filling a <see cref="object"/>.</param>
            /// <param name="item">The <see cref="object"/> used for the method <see cref="CreateObject(IDeserializationData)"/> and
            /// which has to be further initialized.</param>
            public void FillProperties(IDeserializationData data, object item) => throw new NotSupportedException();

            #endregion
        }
        #endregion

        #region Static properties

        /// <summary>
        /// Gets the <see cref="DynamicProperty"/> representing noise state.
        /// </summary>
        public static readonly DynamicProperty NoiseStateProperty = DynamicProperty.Register<double>("NoiseState", 1d, false, null, true);


        #endregion

        #region Fields

        private ICharacteristic _characteristic;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="Processor"/> type.
        /// </summary>
        /// <param name="characteristic">A specified <see cref="ICharacteristic"/> for the new instance.</param>
        public Processor(ICharacteristic characteristic)
        {
            // Null is accepted here, and the activator passes null when no characteristic was
            // saved.
            _characteristic = characteristic;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="ICharacteristic"/> defined for this processor.
        /// </summary>
        public ICharacteristic Characteristic => _characteristic;

        #endregion

        #region Methods

        /// <summary>
        /// Gets the noise state of the given connection in the given context.
        /// </summary>
        public static double NoiseState(IConnection connection, string context)
        {
            // The state is stored per context, so the same connection can hold a different state
            // in each calculation context.
            return connection.Value<double>(NoiseStateProperty.ForContext(context));
        }

        /// <summary>
        /// Sets the noise state of the given connection in the given context.
        /// </summary>
        public static void SetNoiseState(IConnection connection, string context, double state)
        {
            connection.SetValue(NoiseStateProperty.ForContext(context), state);
        }

        /// <summary>
        /// Processes the flow by using internal <see cref="ICharacteristic"/> and returns a result.
        /// </summary>
        /// <param name="connection">A <see cref="IConnection"/> where this processor is assigned to.</param>
        /// <param name="flow">Input <see cref="Flow"/>.</param>
        /// <param name="result">A <see cref="Flow"/> which serves as a result.</param>
        /// <param name="ownerValues">A <see cref="List{PropertyValue}"/> containing set of value peeks from connected elements which have to be used
        /// for calculating the final result.</param>
        /// <param name="context">A <see cref="string"/> value indicating the current context, in which the calculation is being done.</param>
        /// <returns>true if calculation and result were successful, otherwise false.</returns>
        public bool ProcessFlow(IConnection connection, Flow flow, Flow result, List<PropertyValue> ownerValues, string context)
        {
            // The flow passes through untouched and the call always reports success. The
            // characteristic and the noise state are not consulted here.
            return true;
        }

        #region ISerializable

        /// <summary>
        /// Serializes a given <see cref="ISerializationData"/>.
        /// </summary>
        /// <param name="data">The <see cref="ISerializationData"/> which will be serialized.</param>
        public void Serialize(ISerializationData data)
        {
            data.Add(Characteristic, nameof(Characteristic), SerializationType.Interface);
        }
        #endregion
        #endregion

    }
}
