/*
 * Horizontal order for deploying components: left-to-right or right-to-left.
 */
namespace CalreLor.Core
{
    public enum ComponentHorizontalDeploymentDirection
    {
        FromLeftToRight,
        FromRightToLeft,
    }
}
