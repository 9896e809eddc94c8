/*
 * An appearance that also holds a settable object it depends on.
 */
namespace LorsaRa.Data
{
    public interface IDependantAppearance : IAppearance
    {
        object DependsOnObject { get; set; }
    }
}
