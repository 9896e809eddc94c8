/*
 * Declares validation of a value in the context of its owner, returning a string.
 */
namespace LorsaRa.Common.MVVM.Validation
{
    public interface IValueValidator
    {
        string Validate(object value, object owner);
    }
}
