/*
 * Two page border sizes, with A4 as the default zero value.
 */
namespace CalreLor.Core
{
    public enum PageBorderSize
    {
        A4,
        A3,
    }
}
