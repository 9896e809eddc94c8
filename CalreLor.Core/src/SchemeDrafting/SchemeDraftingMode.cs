/*
 * Scheme drafting modes, ordered from Disabled through Easy to Auto.
 */
namespace CalreLor.Core.SchemeDrafting
{
    public enum SchemeDraftingMode
    {
        Disabled,
        Easy,
        Auto
    }
}
