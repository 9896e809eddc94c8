/*
 * Names browser emulation modes by explicit integer values, with Default as zero; each Standards
 * or Edge variant sits just above its base version's value.
 */
namespace CalreLor.Core
{
    // http://msdn.microsoft.com/en-us/library/ee330730.aspx#browser_emulation
    public enum BrowserEmulationVersion
    {
        Default = 0,
        Version7 = 7000,
        Version8 = 8000,
        Version8Standards = 8888,
        Version9 = 9000,
        Version9Standards = 9999,
        Version10 = 10000,
        Version10Standards = 10001,
        Version11 = 11000,
        Version11Edge = 11001
    }
}
