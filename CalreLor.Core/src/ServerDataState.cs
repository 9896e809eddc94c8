/*
 * States of server data, from None through downloading to Valid.
 */
namespace CalreLor.Core
{
    public enum ServerDataState
    {
        None,
        Invalid,
        DownloadingConfiguration,
        Valid
    }
}
