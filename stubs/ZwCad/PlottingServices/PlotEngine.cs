// Stand-in of the CAD host's API (ZwSoft.ZwCAD.PlottingServices), written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;

namespace ZwSoft.ZwCAD.PlottingServices
{
    public enum MatchingPolicy
    {
        MatchDisabled,
        MatchEnabled
    }

    public enum PlotMessageIndex
    {
        StatusTitle,
        Cancel,
        CancelJob,
        SheetProgressCaption
    }

    [Flags]
    public enum PreviewEngineFlags
    {
        Plot = 1,
        PreviousSheet = 2,
        NextSheet = 4
    }

    public enum PreviewEndPlotStatus
    {
        Normal,
        Plot,
        Cancel,
        Next,
        Previous
    }

    public class PlotInfo
    {
        public ObjectId Layout { get; set; }

        public PlotSettings OverrideSettings { get; set; }

        // The override, else the layout's own settings.
        internal PlotSettings Settings => OverrideSettings ?? (Layout.IsNull ? null : Layout.GetObject(OpenMode.ForRead) as PlotSettings) ?? new PlotSettings(true);
    }

    public class PlotInfoValidator
    {
        public MatchingPolicy MediaMatchingPolicy { get; set; }

        /// <summary>
        /// MediaMatchingPolicy is not used here. Validation only applies the device and canonical
        /// medium again, so an unknown device or medium throws ArgumentException from
        /// SetPlotConfigurationName.
        /// </summary>
        public void Validate(PlotInfo info)
        {
            PlotSettings settings = info.Settings;
            PlotSettingsValidator.Current.SetPlotConfigurationName(settings, settings.PlotConfigurationName, settings.CanonicalMediaName);
        }
    }

    public class PlotPageInfo : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class PreviewEndPlotInfo
    {
        public PreviewEndPlotStatus Status { get; internal set; }
    }

    public class PlotProgress : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }

    // Keeps what the plug-in sets and prints progress; it is never cancelled by itself.
    public class PlotProgressDialog : PlotProgress
    {
        private readonly Dictionary<PlotMessageIndex, string> messages = new Dictionary<PlotMessageIndex, string>();
        private int plotProgressPos, sheetProgressPos;

        /// <summary>
        /// All three arguments are ignored, though the host's dialog uses them to set its preview
        /// mode, sheet count and cancel-sheet button.
        /// </summary>
        public PlotProgressDialog(bool isPreview, int sheetCount, bool showCancelSheetButton)
        {
        }

        public int LowerPlotProgressRange { get; set; }

        public int UpperPlotProgressRange { get; set; }

        public int LowerSheetProgressRange { get; set; }

        public int UpperSheetProgressRange { get; set; }

        public bool IsVisible { get; set; }

        public bool IsPlotCancelled => false;

        public bool IsSheetCancelled => false;

        public int PlotProgressPos
        {
            get => plotProgressPos;
            set
            {
                plotProgressPos = value;
                Console.WriteLine("Plot progress: " + value);
            }
        }

        public int SheetProgressPos
        {
            get => sheetProgressPos;
            set
            {
                sheetProgressPos = value;
                Console.WriteLine("Sheet progress: " + value);
            }
        }

        public void set_PlotMsgString(PlotMessageIndex index, string message)
        {
            messages[index] = message;
        }

        public void OnBeginPlot()
        {
            Console.WriteLine("Plot started: " + (messages.TryGetValue(PlotMessageIndex.StatusTitle, out string title) ? title : ""));
        }

        public void OnBeginSheet()
        {
        }

        public void OnEndSheet()
        {
        }

        public void OnEndPlot()
        {
            Console.WriteLine("Plot ended.");
        }
    }

    public static class PlotFactory
    {
        public static PlotEngine CreatePublishEngine()
        {
            return new PlotEngine(false, 0);
        }

        public static PlotEngine CreatePreviewEngine(int flags)
        {
            return new PlotEngine(true, (PreviewEngineFlags)flags);
        }
    }

    // Each page is a caption naming the drawing, device, media and plot window. On EndDocument a
    // file plot writes a .pdf (PDFsharp, one page of the media size) or, for any other extension,
    // a text file of the captions; a device plot appends them to spool.txt in the stand-in home.
    // A preview reads next / previous / plot / cancel at EndPage.
    public class PlotEngine : IDisposable
    {
        private readonly bool preview;
        private readonly PreviewEngineFlags flags;
        private readonly List<Sheet> sheets = new List<Sheet>();
        private string documentName;
        private bool toFile;
        private string fileName;
        private bool plotting;

        internal PlotEngine(bool preview, PreviewEngineFlags flags)
        {
            this.preview = preview;
            this.flags = flags;
        }

        private sealed class Sheet
        {
            public string Device, Caption;
            public double Width, Height;
        }

        // A plot must be ended before the next one begins.
        public void BeginPlot(PlotProgress progress, object parameters)
        {
            if (plotting)
            {
                throw new InvalidOperationException("eInvalidPlotState");
            }
            plotting = true;
        }

        /// <summary>
        /// The copies count and the plot info are ignored, so each page is recorded once however
        /// many copies the host would plot.
        /// </summary>
        public void BeginDocument(PlotInfo plotInfo, string documentName, object parameters, int copies, bool plotToFile, string fileName)
        {
            this.documentName = documentName;
            toFile = plotToFile;
            this.fileName = fileName;
            sheets.Clear();
        }

        public void BeginPage(PlotPageInfo pageInfo, PlotInfo plotInfo, bool lastPage, object parameters)
        {
            PlotSettings settings = plotInfo.Settings;
            string media = PlotSettingsValidator.Current.LocalMediaName(settings) ?? "";
            Match size = Regex.Match(media, @"(\d+(?:\.\d+)?) x (\d+(?:\.\d+)?) 毫米");
            double width = size.Success ? double.Parse(size.Groups[1].Value, CultureInfo.InvariantCulture) : 297;
            double height = size.Success ? double.Parse(size.Groups[2].Value, CultureInfo.InvariantCulture) : 210;
            bool turned = settings.PlotRotation == PlotRotation.Degrees090;
            Extents2d window = settings.PlotWindowArea;
            sheets.Add(new Sheet
            {
                Device = settings.PlotConfigurationName,
                Width = turned ? height : width,
                Height = turned ? width : height,
                Caption = string.Format(CultureInfo.InvariantCulture, "{0} | {1} | {2} | {3} | window {4:0.###},{5:0.###} {6:0.###},{7:0.###}",
                    documentName, settings.PlotConfigurationName, settings.CanonicalMediaName, media,
                    window.MinPoint.X, window.MinPoint.Y, window.MaxPoint.X, window.MaxPoint.Y)
            });
        }

        public void BeginGenerateGraphics(object parameters)
        {
        }

        public void EndGenerateGraphics(object parameters)
        {
        }

        public void EndPage(PreviewEndPlotInfo info)
        {
            if (!preview || info == null)
            {
                return;
            }
            var choices = new Dictionary<string, PreviewEndPlotStatus> { ["cancel"] = PreviewEndPlotStatus.Cancel };
            if (flags.HasFlag(PreviewEngineFlags.Plot)) choices["plot"] = PreviewEndPlotStatus.Plot;
            if (flags.HasFlag(PreviewEngineFlags.NextSheet)) choices["next"] = PreviewEndPlotStatus.Next;
            if (flags.HasFlag(PreviewEngineFlags.PreviousSheet)) choices["previous"] = PreviewEndPlotStatus.Previous;
            while (true)
            {
                string line = Editor.ReadLine("\nPreview " + sheets.Last().Caption + " [" + string.Join("/", choices.Keys) + "]: ");
                if (string.IsNullOrEmpty(line))
                {
                    line = "cancel";
                }
                if (choices.TryGetValue(line.ToLowerInvariant(), out PreviewEndPlotStatus status))
                {
                    info.Status = status;
                    return;
                }
            }
        }

        public void EndDocument(object parameters)
        {
            if (preview || sheets.Count == 0)
            {
                return;
            }
            if (!toFile)
            {
                string spool = Application.Local(Application.Home + @"\spool.txt");
                File.AppendAllLines(spool, sheets.Select(s => s.Device + " <- " + s.Caption));
            }
            else if (Path.GetExtension(fileName).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                WritePdf(Application.Local(fileName));
            }
            else
            {
                File.WriteAllLines(Application.Local(fileName), sheets.Select(s => s.Caption));
            }
        }

        public void EndPlot(object parameters)
        {
            plotting = false;
        }

        public void Dispose()
        {
        }

        private void WritePdf(string path)
        {
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new FileFontResolver();
            }
            using (var document = new PdfDocument())
            {
                foreach (Sheet sheet in sheets)
                {
                    PdfPage page = document.AddPage();
                    page.Width = XUnit.FromMillimeter(sheet.Width);
                    page.Height = XUnit.FromMillimeter(sheet.Height);
                    using (XGraphics graphics = XGraphics.FromPdfPage(page))
                    {
                        graphics.DrawString(sheet.Caption, new XFont("Caption", 10), XBrushes.Black, XUnit.FromMillimeter(10).Point, XUnit.FromMillimeter(15).Point);
                    }
                }
                document.Save(path);
            }
        }

        // PDFsharp finds no fonts by itself here: every face is the first TTF file found.
        private sealed class FileFontResolver : IFontResolver
        {
            private static readonly string[] Files =
            {
                "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arial.ttf")
            };

            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            {
                return new FontResolverInfo("Caption");
            }

            public byte[] GetFont(string faceName)
            {
                return File.ReadAllBytes(Files.First(File.Exists));
            }
        }
    }
}
