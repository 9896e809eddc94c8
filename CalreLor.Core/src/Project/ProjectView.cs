/*
 * Three project views, with Model as the default zero value.
 */
namespace CalreLor.Core.Project
{
    public enum ProjectView
    {
        Model,
        ThreePoleScheme,
        Scheme,
    }
}
