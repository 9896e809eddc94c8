/*
 * Update states, from Invalid through Updating and Valid to UpdatesAvailable.
 */
namespace CalreLor.Core
{
    public enum UpdatesState
    {
        Invalid,
        Updating,
        Valid,
        UpdatesAvailable
    }
}
