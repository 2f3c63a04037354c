/*
 * Maps a block reference's rotation in radians to one of four quarter-turn PlotVariant values.
 * Point3dExtensions.TransformPoint uses the result to pick its rotation case.
 */
using System;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace CadTableExport
{
    internal static class BlockReferenceExtensions
    {
        //根据弧度计算90度的倍数
        public static PlotVariant GetQuarterTurn(this BlockReference blockReference)
        {
            try
            {
                // Divides the angle by π/2, rounds to the nearest whole quarter turn and wraps it
                // with % 4. For example, 1.6 rad gives about 1.019, so 1; and 7 rad gives about
                // 4.456, so 4, then 0.
                return (PlotVariant)(int)(Math.Round(blockReference.Rotation / Math.PI * 2) % 4);
            }
            catch (Exception)
            {
                // The fallback accepts only angles within 0.1 rad of 0, π/2, π or 3π/2. Any other
                // angle gives Standard.
                if (Math.Abs(blockReference.Rotation) < 0.1)
                {
                    return PlotVariant.Standard;
                }

                if (Math.Abs(blockReference.Rotation - Math.PI / 2) < 0.1)
                {
                    return PlotVariant.Extended;
                }

                if (Math.Abs(blockReference.Rotation - Math.PI) < 0.1)
                {
                    return PlotVariant.Compact;
                }

                if (Math.Abs(blockReference.Rotation - Math.PI * 3 / 2) < 0.1)
                {
                    return PlotVariant.Expanded;
                }

                return PlotVariant.Standard;
            }
        }

    }
}
