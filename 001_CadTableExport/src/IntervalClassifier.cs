/*
 * Compares two numbers within a tolerance and returns 0 when they count as equal, 1 when the first
 * is greater and -1 when it is smaller.
 */
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace CadTableExport
{
    class IntervalClassifier
    {
        static double unitLength = 1;

        /// <summary>
        /// Returns 0 when a and b differ by at most c, 1 when a exceeds b + c, and -1 otherwise.
        /// For example, a=5, b=3, c=1 gives 1 because 5 &gt; 4.
        /// </summary>
        public static int ClassifyInterval(double a, double b, double c)
        {
            int result = 0;
            if (a >= b && a <= (b + c))
            {
                result = 0;

            }
            else if (b >= a && (b - c) <= a)
            {
                result = 0;
            }
            else if (a > (b + c))
            {
                result = 1;
            }
            else
            {
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Works like ClassifyInterval with c fixed at unitLength (1), so 2.6 and 2.0 count as
        /// equal.
        /// </summary>
        public static int ClassifyWithUnitLength(double a, double b)
        {
            int result = 0;
            if (a >= b && a <= (b + unitLength))
            {
                result = 0;

            }
            else if (b >= a && b <= a + unitLength)
            {
                result = 0;
            }
            else if (a > (b + unitLength))
            {
                result = 1;
            }
            else
            {
                result = -1;
            }
            return result;
        }

    }
}
