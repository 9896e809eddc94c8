using System;

namespace LorsaRa.Data.Attributes
{
    /// <summary>
    /// Marks a class whose objects can be exported as data, under the given identifier.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DataExportableAttribute : Attribute
    {
        public string Identifier { get; set; }
    }

    /// <summary>
    /// Marks a class whose objects can be imported from data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DataImportableAttribute : Attribute
    {
    }
}
