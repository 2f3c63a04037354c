/*
 * Turns CAD drawings into plot jobs. SelectPlotter picks a plotter from the factory, ToRows
 * converts detected frames into indexed rows, and ToFrameInfos maps rows to per-frame settings and
 * output paths. PlotDrawingsAsync drives each file of a batch through that chain, reporting
 * progress and checking the shared ExportTaskShut flag. SplitFolder and OpenOutputFolder locate
 * and show results under the configured output path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EplotPlugin_Cad_Core.AbstractClass;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Enum;

namespace EplotPlugin_Cad_Core.Common
{
    public static class PlotJobBuilder
    {
        /// <summary>
        /// RealPrint wins over any format. For Default the configured plotter type decides: EX_PLOT
        /// equals pt_Common (0), so the default configuration resolves to PDF and only pt_DWF gives
        /// DWF.
        /// </summary>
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
            // Null or empty input returns an empty list without building a converter.
            if (frames == null || frames.Count == 0)
                return new List<RowPlotData>();
            return new PlotFrameBusinessHeadLessConverter(plotter).GetRowPlotData(frames);
        }

        public static List<PlotFrameInfo> ToFrameInfos(AbstractPlotter plotter, IEnumerable<RowPlotData> rows, string drawingName, string device = null, string media = null)
        {
            string extension = plotter.GetOutPutFileExtension();
            string folder = Path.Combine(Singleton<Config>.Instance.DefaultPdfOutputPath, drawingName);
            // A merged plot deletes its pages' folder afterwards, so the pages get a folder of their own.
            rows = rows.ToList();
            // rows was materialized just above, so Count and the Select below each read the same
            // list. Example: drawing A with 3 rows in SinglePdfFile mode writes
            // <output>\A\<plotter subfolder>\A_2.<ext> for Index 2. One row, or PagePerPdfFile,
            // writes directly to <output>\A.
            if (Singleton<Config>.Instance.PdfOutputMode == Enum_Type_PdfOutputMode.SinglePdfFile && rows.Count() > 1)
                folder = Path.Combine(folder, plotter.SplitedDwgsOutputFolderString());
            // Device and media are copied unchanged, and PlotDrawingsAsync passes neither, so they
            // stay null there. Scale and PlotStyle are left unset.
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

        // Batch: each drawing is opened, its frames plotted and the drawing closed; returns the failures.
        public static async Task<List<string>> PlotDrawingsAsync(AbstractPlotter plotter, List<string> files, Action<double, string> progress)
        {
            // Cached papers are reloaded once before the loop. The cancel flag is cleared so a
            // cancel from an earlier run does not stop this one.
            List<string> failures = new List<string>();
            plotter.ReloadWithPrintCachingPapers();
            Singleton<ExportTaskShut>.Instance.TaskShut = false;
            // TaskShut is checked only between files, so a cancel lets the current drawing finish.
            for (int i = 0; i < files.Count && !Singleton<ExportTaskShut>.Instance.TaskShut; i++)
            {
                // Progress is reported before each file. With 4 files the values are 0, 25, 50 and
                // 75, and the final call reports 100.
                progress(i * 100.0 / files.Count, "(" + (i + 1) + "/" + files.Count + ") " + Path.GetFileName(files[i]));
                // OpenDwg falls back to the active drawing for a missing file, which must not be closed.
                if (!File.Exists(files[i]))
                {
                    // A missing file is recorded as a failure and skipped without opening
                    // anything.
                    failures.Add(Path.GetFileName(files[i]) + ": 文件不存在");
                    continue;
                }
                // A drawing open before the batch (the active one included) is plotted and stays open.
                bool wasOpen = plotter.IsDwgOpen(files[i]);
                object document = null;
                try
                {
                    document = plotter.OpenDwg(files[i]);
                    List<PlotFrame> frames = await plotter.GetPlotFrameFormDwgAsync(document);
                    List<PlotFrameInfo> infos = ToFrameInfos(plotter, ToRows(plotter, frames), Path.GetFileNameWithoutExtension(files[i]));
                    // A drawing with no frames is opened and closed without plotting.
                    if (infos.Count > 0)
                        await plotter.ExecutePlotTaskAsync(infos, document);
                }
                catch (Exception ex)
                {
                    failures.Add(Path.GetFileName(files[i]) + ": " + ex.Message);
                }
                finally
                {
                    // document stays null when OpenDwg threw, so nothing is closed.
                    if (document != null && !wasOpen)
                        plotter.CloseDwg(document);
                }
            }
            // The final message depends on whether the loop stopped because of the cancel flag.
            progress(100, Singleton<ExportTaskShut>.Instance.TaskShut ? "已取消" : "完成");
            return failures;
        }

        // The split writes into a new folder below <output>\<drawing>; the newest one holds its files.
        public static string SplitFolder(string drawingName)
        {
            // GetDirectories throws DirectoryNotFoundException if <output>\<drawing> does not
            // exist.
            DirectoryInfo folder = new DirectoryInfo(Path.Combine(Singleton<Config>.Instance.DefaultPdfOutputPath, drawingName));
            // Takes the subfolder with the latest creation time, or the drawing folder itself when
            // it has no subfolders.
            return folder.GetDirectories().OrderBy(d => d.CreationTimeUtc).LastOrDefault()?.FullName ?? folder.FullName;
        }

        public static void OpenOutputFolder(string folder = null)
        {
            // Quoting keeps a path with spaces as one argument. A null folder opens the configured
            // output path.
            Process.Start("explorer.exe", "\"" + (folder ?? Singleton<Config>.Instance.DefaultPdfOutputPath) + "\"");
        }
    }
}
