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
        public void PlotterFindsPolylineLineAndScaledBlockFramesTopRowFirstSkipsSmallRectanglesAndEndsOnce()
        {
            Singleton<Config>.Instance = new Config { IgnoreLengthThreshold = 50 };
            Drawing.New();
            Drawing.Add(Drawing.Rectangle(0, 0, 420, 297));
            Drawing.Lines(500, 0, 420, 297);
            ObjectId block = Drawing.Block("A3FRAME", Drawing.Rectangle(0, 0, 420, 297));
            Drawing.Add(new BlockReference(new Point3d(0, 400, 0), block));
            Drawing.Add(Drawing.Rectangle(1000, 0, 20, 20));
            // Frames drawn small in blocks that are inserted at a large scale.
            ObjectId lines = Drawing.Block("LINES", new Line(new Point3d(0, 0, 0), new Point3d(42, 0, 0)), new Line(new Point3d(42, 0, 0), new Point3d(42, 29.7, 0)),
                new Line(new Point3d(42, 29.7, 0), new Point3d(0, 29.7, 0)), new Line(new Point3d(0, 29.7, 0), new Point3d(0, 0, 0)));
            Drawing.Add(new BlockReference(new Point3d(500, 400, 0), lines) { ScaleFactors = new Scale3d(10) });
            ObjectId small = Drawing.Block("SMALL", Drawing.Rectangle(0, 0, 10.5, 7.425));
            Drawing.Add(new BlockReference(new Point3d(1000, 400, 0), small) { ScaleFactors = new Scale3d(40) });
            var plotter = PlotterFactory.Instance.GetPlotter();
            int ends = 0;
            plotter.OnGetPlotFrameEnd = () => ends++;

            var frames = plotter.GetPlotFrameFormActiveDocument();

            Assert.Equal(new[] { (0.0, 400.0), (500.0, 400.0), (1000.0, 400.0), (0.0, 0.0), (500.0, 0.0) },
                frames.Select(f => (f.LeftBottomPoint.X, f.LeftBottomPoint.Y)).ToArray());
            Assert.All(frames, f => Assert.Equal((420.0, 297.0), (f.Width, f.Height)));
            Assert.Equal(1, ends);
        }
    }
}
