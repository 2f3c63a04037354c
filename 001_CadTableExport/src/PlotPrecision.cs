/*
 * Four precision levels, numbered 0 to 3 in declared order.
 */
namespace CadTableExport
{
    public enum PlotPrecision
    {
        Primary,
        Secondary,
        Tertiary,
        Quaternary
    }
}
