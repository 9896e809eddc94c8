/*
 * Button sets for a message box; Ok and OkCancel alias OK and OKCancel.
 */
namespace LorsaRa.Common.MVVM
{
    public enum BradazaMessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
        Ok = OK,
        OkCancel = OKCancel,
        YesNoCancel = 3,
        YesNo = 4
    }
}
