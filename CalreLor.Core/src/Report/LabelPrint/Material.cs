using System;
using System.Collections.Generic;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;

namespace CalreLor.Core.Report.LabelPrint
{
    /// <summary>
    /// Defines the loaded material.
    /// </summary>
    public class Material : ISerializable
    {
        /// <summary>
        /// The label areas.
        /// </summary>
        private List<LabelArea> _areas;

        /// <summary>
        /// Initializes a new instance of the <see cref="Material"/> class.
        /// </summary>
        /// <param name="labelSize">The label size.</param>
        public Material(Size2 labelSize)
        {
            // LabelSize.Height is the label length along the feed. JScriptBuilder uses it with Gap
            // as the pitch.
            LabelSize = labelSize;
            // An empty list means the whole label is treated as one area; see GetArea.
            _areas = new List<LabelArea>();
        }

        /// <summary>
        /// Gets the label areas.
        /// </summary>
        public List<LabelArea> LabelAreas
        {
            get
            {
                return _areas;
            }
        }

        /// <summary>
        /// Gets the label areas count.
        /// </summary>
        /// <value>
        /// The label areas count.
        /// </value>
        public int LabelAreasCount
        {
            get
            {
                return _areas.Count;
            }
        }

        /// <summary>
        /// Gets or sets the gap in mm.
        /// </summary>
        /// <value>
        /// The gap.
        /// </value>
        public double Gap { get; set; }
        /// <summary>
        /// Gets the size of the label.
        /// </summary>
        /// <value>
        /// The size of the label.
        /// </value>
        public Size2 LabelSize { get; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the type of the photocell.
        /// </summary>
        /// <value>
        /// The type of the photocell.
        /// </value>
        public string PhotocellType { get; set; }

        /// <summary>
        /// Gets or sets the zero point offset to the print area.
        /// </summary>
        /// <value>
        /// The zero point offset.
        /// </value>
        public Vector2 ZeroPointOffset { get; set; }

        /// <summary>
        /// Adds the area.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="horizontalOffset">The horizontal offset.</param>
        /// <param name="verticalOffset">The vertical offset.</param>
        public void AddArea(
            double width,
            double height,
            double horizontalOffset,
            double verticalOffset)
        {
            _areas.Add(
                new LabelArea(
                    width,
                    height,
                    horizontalOffset,
                    verticalOffset));
        }

        /// <summary>
        /// Gets the area.
        /// </summary>
        /// <param name="areaIndex">Index of the area.</param>
        /// <returns>The area.</returns>
        public LabelArea GetArea(int areaIndex)
        {
            // Only index 0 on a material without areas gets a synthesized area (label size plus
            // ZeroPointOffset). Any other index goes to the list and throws
            // ArgumentOutOfRangeException if out of range.
            if (areaIndex == 0 &&
                LabelAreasCount == 0)
            {
                // if no area is defined, the size and offset is the area itself
                return new LabelArea(LabelSize, ZeroPointOffset);
            }
            return _areas[areaIndex];
        }

        /// <summary>
        /// Clears the areas.
        /// </summary>
        public void ClearAreas()
        {
            _areas.Clear();
        }

        /// <summary>
        /// Serialize the Object.
        /// </summary>
        /// <param name="data">Interface to an object serialization data store.</param>
        public void Serialize(ISerializationData data)
        {
            // Stored names must match those read by the Activator. LabelSize is read in
            // CreateObject because it is get-only.
            data.AddArray(_areas, nameof(LabelAreas), false, SerializationType.ResolvableObject);
            data.AddValueType(LabelSize, nameof(LabelSize));
            data.AddValueType(Gap, nameof(Gap));
            data.AddReferenceType(Name, nameof(Name));
            data.AddReferenceType(PhotocellType, nameof(PhotocellType));
            data.AddValueType(ZeroPointOffset, nameof(ZeroPointOffset));
        }

        /// <summary>
        /// Class <see cref="Activator"/>.
        /// </summary>
        public class Activator : IObjectActivator
        {
            /// <summary>
            /// Gets a value indicating whether the object activator instance will fill all required properties after creation.
            /// </summary>
            /// <value>
            ///   <c>true</c> if the object activator instance will do the filling the properties after creation; otherwise, <c>false</c>.
            /// </value>
            public bool CanFillProperties => true;

            /// <summary>
            /// Creates an object with default data values.
            /// </summary>
            /// <param name="data">Interface to an object deserialization data source.</param>
            /// <returns>The <see cref="object"/>.</returns>
            public object CreateObject(IDeserializationData data)
            {
                // A missing label size becomes a zero size.
                return new Material(
                    data.GetPropertyValue<Size2>(nameof(LabelSize), default(Size2)));
            }

            /// <summary>
            /// Updates the items properties data.
            /// </summary>
            /// <param name="data">Interface to an object deserialization data source.</param>
            /// <param name="item">The item.</param>
            public void FillProperties(IDeserializationData data, object item)
            {
                (item as Material).Gap = data.GetPropertyValue(nameof(Gap), 0.0);
                (item as Material).Name = data.GetPropertyValue(nameof(Name), default(string));
                (item as Material).PhotocellType = data.GetPropertyValue(nameof(PhotocellType), default(string));
                (item as Material).ZeroPointOffset = data.GetPropertyValue(nameof(ZeroPointOffset), default(Vector2));
                (item as Material)._areas = data.GetPropertyValue(nameof(LabelAreas), default(List<LabelArea>)) ?? new List<LabelArea>();
            }
        }
    }
}
