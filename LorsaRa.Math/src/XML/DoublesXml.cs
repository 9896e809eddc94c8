using System.Linq;
using LorsaRa.Common.XML;

namespace LorsaRa.Math
{
    /// <summary>
    /// Writes and reads the numbers of a value type (vector, size, matrix) as one text value, separated by ';',
    /// in the writer's culture and in round-trip format, as Margin and PageSize of LorsaRa.Common are written.
    /// </summary>
    internal static class DoublesXml
    {
        public static void Write(IWriter writer, System.Xml.XmlWriter xmlWriter, params double[] values)
        {
            xmlWriter.WriteValue(string.Join(";", values.Select(value => value.ToString("R", writer.Culture))));
        }

        public static double[] Read(IReader reader, System.Xml.XmlReader xmlReader)
        {
            xmlReader.Read();
            return xmlReader.Value.Split(';').Select(text => LorsaRa.Common.XML.Helper.ParseDouble(text, reader.Culture)).ToArray();
        }
    }
}
