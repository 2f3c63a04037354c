using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EplotPlugin_Cad_Core.AbstractClass;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Enum;

namespace EplotPlugin_Cad_Core.Common
{
    public static class PlotJobBuilder
    {
        public static AbstractPlotter SelectPlotter(OutputFormat format, BusinessMode mode = BusinessMode.JustPrint)
        {
            AbstractFactory factory = CoreServiceLocator.Factory;
            if (mode == BusinessMode.RealPrint)
                return factory.GetRealPlotter();
            if (format == OutputFormat.Default)
                format = Singleton<Config>.Instance.PlotterType == Enum_Type_PlotterType.EX_PLOT ? OutputFormat.PDF : OutputFormat.DWF;
            return format == OutputFormat.PDF ? factory.GetPlotter() : factory.GetDWFPlotter();
        }

        public static List<RowPlotData> ToRows(AbstractPlotter plotter, List<PlotFrame> frames)
        {
            if (frames == null || frames.Count == 0)
                return new List<RowPlotData>();
            return new PlotFrameBusinessHeadLessConverter(plotter).GetRowPlotData(frames);
        }

        public static List<PlotFrameInfo> ToFrameInfos(AbstractPlotter plotter, IEnumerable<RowPlotData> rows, string drawingName, string device = null, string media = null)
        {
            string extension = plotter.GetOutPutFileExtension();
            string folder = Path.Combine(Singleton<Config>.Instance.DefaultPdfOutputPath, drawingName);
            return rows.Select(row => new PlotFrameInfo
            {
                PlotFrame = row.PlotFrame,
                Index = row.Index,
                FileSavePath = Path.Combine(folder, drawingName + "_" + row.Index + "." + extension),
                Plotsize = plotter.GetDevicePaperMediaNames(row.PlotFrame),
                // The frame's orientation is in PaperFrame.IsWidthHightReverse; the validator turns the plot by it.
                Rotation = Enum_Type_Rotation.Landscape,
                PlotCenter = true,
                Offset = new Core_Point2d(0, 0),
                RealPlotterName = device,
                RealPlotterPlotSize = media
            }).ToList();
        }

        public static void OpenOutputFolder(string folder = null)
        {
            Process.Start("explorer.exe", "\"" + (folder ?? Singleton<Config>.Instance.DefaultPdfOutputPath) + "\"");
        }
    }
}
