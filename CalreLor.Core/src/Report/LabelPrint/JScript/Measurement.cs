/*
 * Byte-backed enums for label units (Milimeters is zero) and printing method (Transfer is zero).
 */
namespace CalreLor.Core.Report.LabelPrint.JScript
{
    public enum Measurement : byte
    {
        Milimeters = 0,
        Inches
    }

    public enum PrintingMethod : byte
    {
        Transfer = 0,
        DirectThermal
    }
}
