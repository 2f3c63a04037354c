/*
 * Holds two mutable Vector32 endpoints; GetBlockExtents overwrites them in place while it tracks
 * the frame borders.
 */
namespace CadTableExport
{
    public class Segment
    {
        private Vector32 start;
        private Vector32 end;

        public Vector32 Start
        {
            get { return start; }
            set { start = value; }
        }

        public Vector32 End
        {
            get { return end; }
            set { end = value; }
        }
    }
}
