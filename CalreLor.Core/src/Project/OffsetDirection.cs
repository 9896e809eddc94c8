/*
 * Four directions for an offset, relative to a reference position.
 */
namespace CalreLor.Core.Project
{
    public enum OffsetDirection
    {
        ToTheRight,
        ToTheLeft,
        Bellow,
        Above
    }
}
