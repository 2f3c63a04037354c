/*
 * Holds a minimum and maximum corner as Vector3 values.
 */
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace CadTableExport
{
    class SegmentBounds
    {
        public Vector3 MinPoint { get; set; }
        public Vector3 MaxPoint { get; set; }

    }
}
