/*
 * Two orders for the position table: alphabetical or by front-view position.
 */
namespace CalreLor.Core.Report
{
    public enum PositionTableOrder
    {
        Alphabetical,
        FrontViewPosition
    }
}
