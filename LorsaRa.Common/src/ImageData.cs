using System;

namespace LorsaRa.Common
{
   using LorsaRa.Common.XML;
   
   /// <summary>
   /// Image data with width, height and image information.
   /// </summary>
   /// <remarks>This class is immutable and thread safe.</remarks>
   public class ImageData : ISerializable
   {
      /// <summary>
      /// Gets the <see cref="int"/> with the width of the image.
      /// </summary>
      public int Width { get; }
      /// <summary>
      /// Gets the <see cref="int"/> with the height of the image.
      /// </summary>
      public int Height { get; }

      /// <summary>
      /// Gets the <see cref="byte"/>[] with information about the image.
      /// </summary>
      public byte[] Data { get; }

      /// <summary>
      /// Creates an ImageData. Should not be used, since it is immutable, use ImageProvider instead.
      /// </summary>
      /// <param name="width"><see cref="int"/> with width of the image.</param>
      /// <param name="height"><see cref="int"/> with height of the image.</param>
      /// <param name="data"><see cref="byte"/>[] with image infomation.</param>
      public ImageData(int width, int height, byte[] data)
      {
         // Data is stored as the reference that was passed in; the class does not copy the array
         // itself.
         Width = width;
         Height = height;
         Data = data;
      }

      /// <summary>
      /// Activator to be used with XMLSerializer.
      /// </summary>
      public class Activator: IObjectActivator
      {
         /// <summary>
         /// Return <see cref="bool.False"/>, since properties isn't usable after creation.
         /// </summary>
         public bool CanFillProperties
         {
            get
            {
               // Returning false means all values must be supplied to the constructor inside
               // CreateObject.
               return false;
            }
         }

         /// <summary>
         /// Creates a ImageData and sets all the property value information that was serialized.
         /// </summary>
         /// <param name="data">Deserialized data created in <see cref="CreateObject(IDeserializationData)"/></param>
         public object CreateObject(IDeserializationData data)
         {
            // A missing Width or Height becomes 0 and a missing Data becomes null, so partial
            // input still deserializes.
            return new ImageData(data.GetPropertyValue(nameof(Width), 0),
                                 data.GetPropertyValue(nameof(Height), 0),
                                 data.GetPropertyValue(nameof(Data), (byte[])null));
         }

         /// <summary>
         /// Not Implemented, since it can't be used.
         /// </summary>
         public void FillProperties(IDeserializationData data, object item)
         {
            // This is never reached, because CanFillProperties is false.
            throw new NotImplementedException();
         }
      }

      /// <summary>
      /// Serializes all information.
      /// </summary>
      public void Serialize(ISerializationData data)
      {
         data.AddValueType(Width, nameof(Width));
         data.AddValueType(Height, nameof(Height));
         // The pixel bytes are written as binary data, not as a value type; the property names
         // must match the ones CreateObject reads.
         data.AddBinary(Data, nameof(Data));
      }
   }
}
