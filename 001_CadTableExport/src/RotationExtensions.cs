/*
 * Rounds a block reference's Rotation, in radians, to the nearest count of quarter turns modulo 4
 * and returns that count as a PlotPrecision. Example: 1.6 rad gives 1.02, rounded to 1, so
 * Secondary; 2π gives 4, which % 4 turns into 0.
 */
using System;

namespace CadTableExport
{
    public static class RotationExtensions
    {
        public static PlotPrecision GetRotation(this global::ZwSoft.ZwCAD.DatabaseServices.BlockReference blockReference)
        {
            try
            {
                return (PlotPrecision)(int)(Math.Round(blockReference.Rotation / Math.PI * 2) % 4);
            }
            catch (Exception)
            {
                // The fallback matches each quarter angle within 0.1 rad and returns Primary
                // otherwise.
                if (Math.Abs(blockReference.Rotation) < 0.1)
                {
                    return PlotPrecision.Primary;
                }
                if (Math.Abs(blockReference.Rotation - Math.PI * 0.5) < 0.1)
                {
                    return PlotPrecision.Secondary;
                }

                if (Math.Abs(blockReference.Rotation - Math.PI) < 0.1)
                {
                    return PlotPrecision.Tertiary;
                }

                if (Math.Abs(blockReference.Rotation - Math.PI * 1.5) < 0.1)
                {
                    return PlotPrecision.Quaternary;
                }

                return PlotPrecision.Primary;
            }
        }
    }
}
