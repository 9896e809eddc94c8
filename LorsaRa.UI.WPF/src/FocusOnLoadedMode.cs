/*
 * A byte-backed enumeration with three modes: Never, Once and Always.
 */
namespace LorsaRa.UI.WPF
{
    public enum FocusOnLoadedMode : byte
    {
        Never = 0,
        Once = 1,
        Always = 2,
    }
}
