/*
 * Plain data carriers passed between plotting, export, preview and directory generation: export
 * targets, text positions, plotter paper listings, merge entries, preview results, shade-plot
 * choices, frame title lookups, PDF progress, and the directory table template with its columns.
 * The types only hold state. PreviewPlotResult adds factory methods, so a result is built either
 * as a success with no message or as a failure carrying one.
 */
using System.Collections.Generic;
using EplotPlugin_Cad_Core.Enum;

namespace EplotPlugin_Cad_Core.DataClass
{
    public class ExportInfo
    {
        public ExportInfo(string name, string dwgFileFullPath, string outputPath)
        {
            Name = name;
            DwgFileFullPath = dwgFileFullPath;
            OutputPath = outputPath;
        }

        public string Name { get; set; }
        public string DwgFileFullPath { get; set; }
        public string OutputPath { get; set; }
    }

    public class TextWorldPositionData
    {
        public TextWorldPositionData(object textObj, Core_Point2d worldPosition)
        {
            TextObj = textObj;
            WorldPosition = worldPosition;
        }

        public object TextObj { get; set; }
        public Core_Point2d WorldPosition { get; set; }
    }

    public class PaperContent
    {
        public PaperContent(string mediaName, string localName)
        {
            MediaName = mediaName;
            LocalName = localName;
        }

        public string MediaName { get; set; }
        public string LocalName { get; set; }
    }

    public class PlotterContent
    {
        /// <summary>
        /// Papers keeps the list passed in, so later changes to that list show here.
        /// </summary>
        public PlotterContent(string plotterName, List<PaperContent> papers)
        {
            PlotterName = plotterName;
            Papers = papers;
        }

        public string PlotterName { get; set; }
        public List<PaperContent> Papers { get; set; }
    }

    public class MergeFile
    {
        public int Index { get; set; }
        public string FilePath { get; set; }
    }

    public class PreviewPlotResult
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Error keeps the message as given; Success leaves Message null, so readers of Message
        /// must allow null.
        /// </summary>
        public static PreviewPlotResult Error(string message)
        {
            return new PreviewPlotResult { IsSuccess = false, Message = message };
        }

        public static PreviewPlotResult Success()
        {
            return new PreviewPlotResult { IsSuccess = true };
        }
    }

    /// <summary>
    /// Type and VisualStyleKey hold the same kinds of value as the two arguments of
    /// IShadePlotTypeConverter.Convert.
    /// </summary>
    public class ShadePlotBusinessModel
    {
        public string DisplayName { get; set; }
        public Enum_Type_ShadePlotType Type { get; set; }
        public string VisualStyleKey { get; set; }
    }

    public class GetFrameNameAndNoHeadlessResultData
    {
        /// <summary>
        /// FrameName and FrameNo are stored whatever the code is, so for Cancel,
        /// MultipleSelectionsMade or HandlerFail they hold whatever the caller passed.
        /// </summary>
        public GetFrameNameAndNoHeadlessResultData(Enum_Type_GetFrameNameAndNoHeadlessResultDataCode code, string frameName, string frameNo)
        {
            Code = code;
            FrameName = frameName;
            FrameNo = frameNo;
        }

        public Enum_Type_GetFrameNameAndNoHeadlessResultDataCode Code { get; set; }
        public string FrameName { get; set; }
        public string FrameNo { get; set; }
    }

    public class PlotPdfProgressData
    {
        /// <summary>
        /// Index and TotalCount are stored as given, with no check that Index lies within
        /// TotalCount.
        /// </summary>
        public PlotPdfProgressData(string filePath, int totalCount, int index)
        {
            FilePath = filePath;
            TotalCount = totalCount;
            Index = index;
        }

        public string FilePath { get; set; }
        public int TotalCount { get; set; }
        public int Index { get; set; }
    }

    /// <summary>
    /// Defaults describe a 20-row table with cells 8 high under a 10-high header, and PageOffset
    /// 20. Page number, total pages and offset positions start at 0.
    /// </summary>
    public class TemplateDefinition
    {
        public List<ColumnTemplate> Columns { get; set; } = new List<ColumnTemplate>();
        public int RowCount { get; set; } = 20;
        public double CellHeight { get; set; } = 8;
        public double HeaderHeight { get; set; } = 10;
        public string FileName { get; set; }
        public double PageOffset { get; set; } = 20;
        public double PageNumberPosX { get; set; }
        public double PageNumberPosY { get; set; }
        public double TotalPagesPosX { get; set; }
        public double TotalPagesPosY { get; set; }
        public string PageNumberFontStyle { get; set; } = "Standard";
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
    }

    /// <summary>
    /// A default column is 40 wide, with centered header and cell text, text heights 3.5 and 3,
    /// width ratios 0.8, empty color strings and Standard styles.
    /// </summary>
    public class ColumnTemplate
    {
        public double Width { get; set; } = 40;
        public string ColumnText { get; set; }
        public string ColumnKey { get; set; }
        public string HeaderAlign { get; set; } = "center";
        public string CellAlign { get; set; } = "center";
        public double HeaderTextHeight { get; set; } = 3.5;
        public double CellTextHeight { get; set; } = 3;
        public double HeaderWidthRatio { get; set; } = 0.8;
        public double CellWidthRatio { get; set; } = 0.8;
        public string HeaderTextColor { get; set; } = "";
        public string CellTextColor { get; set; } = "";
        public string HeaderStyle { get; set; } = "Standard";
        public string CellStyle { get; set; } = "Standard";
    }
}
