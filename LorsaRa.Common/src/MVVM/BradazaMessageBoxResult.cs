/*
 * Message box results; Ok is an alias sharing the value of OK.
 */
namespace LorsaRa.Common.MVVM
{
    public enum BradazaMessageBoxResult
    {
        None = 0,
        OK = 1,
        Ok = OK,
        Cancel = 2,
        Yes = 6,
        No = 7
    }
}
