using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;

namespace CalreLor.Core.Report.LabelPrint
{
    /// <summary>
    /// Defines the label print area.
    /// </summary>
    public struct LabelArea : ISerializable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LabelArea"/> struct.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="horizontalOffset">The horizontal offset.</param>
        /// <param name="verticalOffset">The vertical offset.</param>
        public LabelArea(double width, double height, double horizontalOffset, double verticalOffset)
            : this(new Size2(width, height), new Vector2(horizontalOffset, verticalOffset))
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelArea"/> struct.
        /// </summary>
        /// <param name="labelSize">The label size.</param>
        /// <param name="labelOffset">The label offset.</param>
        public LabelArea(Size2 labelSize, Vector2 labelOffset)
        {
            // Offset is measured from the label's zero position, in the same unit as Size.
            Size = labelSize;
            Offset = labelOffset;
        }

        /// <summary>
        /// Gets the size of the area.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public Size2 Size { get; }
        /// <summary>
        /// Gets the offset to the zero position.
        /// </summary>
        /// <value>
        /// The offset.
        /// </value>
        public Vector2 Offset { get; }
    

        /// <summary>
        /// Serialize the Object.
        /// </summary>
        /// <param name="data">Interface to an object serialization data store.</param>
        public void Serialize(ISerializationData data)
        {
            // Both values are stored by name. The activator reads them back by the same names in
            // CreateObject.
            data.AddValueType(Size, nameof(Size));
            data.AddValueType(Offset, nameof(Offset));
        }

        /// <summary>
        /// Class <see cref="Activator"/>.
        /// </summary>
        public class Activator : IObjectActivator
        {
            /// <summary>
            /// Gets a value indicating whether the object activator instance will do the filling the properties after creation.
            /// </summary>
            /// <value>
            ///   <c>true</c> if the object activator instance will do the filling the properties after creation; otherwise, <c>false</c>.
            /// </value>
            public bool CanFillProperties => false;

            /// <summary>
            /// Creates an object with default data values.
            /// </summary>
            /// <param name="data">Interface to an object deserialization data source.</param>
            /// <returns>The object.</returns>
            public object CreateObject(IDeserializationData data)
            {
                // Size and Offset are get-only, so everything is read here. A missing value
                // becomes a zero size or offset.
                return new LabelArea(
                    data.GetPropertyValue(nameof(Size), default(Size2)),
                    data.GetPropertyValue(nameof(Offset), default(Vector2)));
            }

            /// <summary>
            /// Updates the items properties data.
            /// </summary>
            /// <param name="data">Interface to an object deserialization data source.</param>
            /// <param name="item">The item.</param>
            public void FillProperties(IDeserializationData data, object item)
            {
            }
        }

    }
}
