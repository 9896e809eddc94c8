/*
 * Kinds of custom product, with Miscellaneous as the default zero value.
 */
namespace CalreLor.Core.CustomProductWizard
{
    public enum ProductType
    {
        Miscellaneous,
        Fuse,
        Contactor,
        CircuitBreaker,
        Cabinet,
        Ventilation,
    }
}
