/*
 * Four internal variant values, numbered 0 to 3 in declared order.
 */
namespace CadTableExport
{
    enum PlotVariant
    {
        Standard,
        Extended,
        Compact,
        Expanded
    }
}
