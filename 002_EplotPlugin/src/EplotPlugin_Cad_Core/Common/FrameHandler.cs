/*
 * Turns detected plot frames into table rows and handles the selected row. GetRowPlotData numbers
 * frames from 1, asks the plotter for each frame's block attributes and best paper, and reads the
 * frame name and number from the attribute tags set in Config. FrameHandler checks that a row has
 * both values and saves them, with the drawing name, to FrameNameAndNo.json.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EplotPlugin_Cad_Core.AbstractClass;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Utils;

namespace EplotPlugin_Cad_Core.Common
{
    public class PlotFrameBusinessHeadLessConverter
    {
        private readonly AbstractPlotter plotter;

        public PlotFrameBusinessHeadLessConverter(AbstractPlotter plotter)
        {
            this.plotter = plotter;
        }

        public List<RowPlotData> GetRowPlotData(List<PlotFrame> frames)
        {
            Config config = Singleton<Config>.Instance;
            List<RowPlotData> rows = new List<RowPlotData>();
            for (int i = 0; i < frames.Count; i++)
            {
                PlotFrame frame = frames[i];
                // A null attribute set is treated as empty.
                Dictionary<string, string> attributes = plotter.GetBlockAttributesInPlotFrame(frame) ?? new Dictionary<string, string>();
                rows.Add(new RowPlotData
                {
                    PlotFrame = frame,
                    Index = i + 1,
                    PaperFrame = plotter.FindBestMatchPaper(frame),
                    FrameName = AttributeValue(attributes, config.FrameNameTag),
                    FrameNo = AttributeValue(attributes, config.FrameNoTag)
                });
            }
            return rows;
        }

        private static string AttributeValue(Dictionary<string, string> attributes, string tag)
        {
            // Tag lookup ignores case and takes the first match; a missing tag or a null value
            // gives an empty string.
            return attributes.FirstOrDefault(a => string.Equals(a.Key, tag, StringComparison.OrdinalIgnoreCase)).Value ?? "";
        }
    }

    public class FrameHandler
    {
        private readonly AbstractPlotter plotter;

        public FrameHandler(AbstractPlotter plotter)
        {
            this.plotter = plotter;
        }

        public bool ValidateSelectedRow(RowPlotData row)
        {
            return row != null && !string.IsNullOrWhiteSpace(row.FrameName) && !string.IsNullOrWhiteSpace(row.FrameNo);
        }

        public bool SaveFrameNameAndNoJson(RowPlotData row)
        {
            try
            {
                JsonFileHelper.Write(Path.Combine(Config.ApplicationPath, "FrameNameAndNo.json"), new
                {
                    Drawing = plotter.GetCurrentDocumentFullName(),
                    row.FrameName,
                    row.FrameNo,
                    Paper = row.PaperFrame?.Id
                });
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Singleton<Logger>.Instance.Error("图名图号保存失败：" + ex.Message);
                return false;
            }
        }

        public string GetFrameName(RowPlotData row)
        {
            return row.FrameName;
        }

        public string GetFrameNo(RowPlotData row)
        {
            return row.FrameNo;
        }
    }
}
