using System;

namespace LorsaRa.Common.XML
{
    /// <summary>
    /// Marks a nested <see cref="IXmlWriter"/> that writes the type it is declared in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class AutoRegisteredXmlWriterAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a nested <see cref="IXmlParser"/> that reads the type it is declared in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class AutoRegisteredXmlParserAttribute : Attribute
    {
    }
}
