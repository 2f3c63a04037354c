/*
 * Checks that the active plotter finds frames drawn as a closed polyline, as four lines and as a
 * block reference. It returns them top row first, then left to right, and drops a rectangle
 * smaller than Config.IgnoreLengthThreshold.
 */
using System.Linq;
using CadTableExport;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.Design;
using Xunit;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace EplotPlugin.Tests
{
    public class FrameFindingTests
    {
        [Fact]
        public void PlotterFindsPolylineLineAndBlockFramesTopRowFirstAndSkipsSmallRectangles()
        {
            // Replaces the shared Config singleton, so the 20 × 20 rectangle falls under the
            // threshold of 50 while the 420 × 297 frames pass.
            Singleton<Config>.Instance = new Config { IgnoreLengthThreshold = 50 };
            Drawing.New();
            Drawing.Add(Drawing.Rectangle(0, 0, 420, 297));
            Drawing.Lines(500, 0, 420, 297);
            ObjectId block = Drawing.Block("A3FRAME", Drawing.Rectangle(0, 0, 420, 297));
            Drawing.Add(new BlockReference(new Point3d(0, 400, 0), block));
            Drawing.Add(Drawing.Rectangle(1000, 0, 20, 20));

            var frames = PlotterFactory.Instance.GetPlotter().GetPlotFrameFormActiveDocument();

            Assert.Equal(new[] { (0.0, 400.0), (0.0, 0.0), (500.0, 0.0) },
                frames.Select(f => (f.LeftBottomPoint.X, f.LeftBottomPoint.Y)).ToArray());
            Assert.All(frames, f => Assert.Equal((420.0, 297.0), (f.Width, f.Height)));
        }
    }
}
