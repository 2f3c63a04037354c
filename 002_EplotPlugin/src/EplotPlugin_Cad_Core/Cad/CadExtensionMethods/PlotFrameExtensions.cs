/*
 * Width divided by height for plot and paper frames; a 420 × 297 frame gives about 1.414, and
 * FindBestMatchPaper compares papers by this value.
 */
using EplotPlugin_Cad_Core.DataClass;

namespace EplotPlugin_Cad_Core.Cad.CadExtensionMethods
{
    public static class PlotFrameExtensions
    {
        public static double AspectRatio(this PlotFrame plotFrame)
        {
            return plotFrame.Width / plotFrame.Height;
        }

        public static double AspectRatio(this PaperFrame paperFrame)
        {
            return paperFrame.Width / paperFrame.Height;
        }
    }
}
