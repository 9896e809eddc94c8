/*
 * Two cabinet orientations: Horizontal, the default zero value, and Vertical.
 */
namespace CalreLor.Core
{
    public enum CabinetOrientation
    {
        Horizontal,
        Vertical
    }
}
