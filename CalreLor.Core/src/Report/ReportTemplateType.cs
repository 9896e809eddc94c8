/*
 * Byte-backed report template kinds: documentation, or type label.
 */
namespace CalreLor.Core.Report
{
    public enum ReportTemplateType : byte
    {
        Documentation,
        TypeLabel
    }
}
