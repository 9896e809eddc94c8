/*
 * Vertical order for deploying components: top-down or bottom-up.
 */
namespace CalreLor.Core
{
    public enum ComponentDeploymentDirection
    {
        FromTopToBottom,
        FromBottomToTop
    }
}
