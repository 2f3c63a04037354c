/*
 * Drives ZwCAD for a plotting plugin. It opens and activates drawings, reads the paper list of the
 * plugin's plot device, finds plot frames, collects text inside a frame, plots frames to PDF pages
 * and can merge them, previews pages, splits frames into separate DWG files, merges DWG files into
 * a grid, and draws numbered preview labels. Each plot loop chains the steps of plotStrategy in a
 * fixed order: LookAt, layout, plot info, plot settings, window range, validator, device and
 * paper, and file generation. The loops share the static PublishEngine and the global
 * ExportTaskShut flag, which is checked before every frame. Work that touches the editor is sent
 * through InvokeUiThreadAction when that action is set.
 */
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.AbstractClass;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Enum;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.GraphicsInterface;
using ZwSoft.ZwCAD.PlottingServices;

#pragma warning disable 8618, 8625, 8632, 8601 //这些警报并不影响我的设计

namespace CadTableExport
{
    /// <summary>
    /// Implements the abstract plotter contract against ZwCAD's document manager, editor and
    /// plotting services. Most members act on the active document, so calls that switch documents
    /// change what later calls work on.
    /// </summary>
    public class CadPlotter : AbstractPlotter
    {
        /// <summary>
        /// Shared by every instance because it is static. Every plot method replaces it with a new
        /// engine from PlotFactory.CreatePublishEngine before its loop, so the engine made in Init
        /// is only used until the first plot.
        /// </summary>
        public static PlotEngine PublishEngine;
        /// <summary>
        /// Created once in Init with flag value 1. ExecutePlotPreviewSync does not use this field;
        /// it creates its own preview engine for each page it shows.
        /// </summary>
        public static PlotEngine PreviewEngine;
        /// <summary>
        /// Runs the base setup first, then creates each engine only when its field is still null.
        /// Repeated calls, including the one made by ResetPlotter, therefore keep the engines that
        /// already exist.
        /// </summary>
        public override void Init()
        {
            base.Init();
            if (PublishEngine == null) PublishEngine = PlotFactory.CreatePublishEngine();
            if (PreviewEngine == null) PreviewEngine = PlotFactory.CreatePreviewEngine(1);
        }
        /// <summary>
        /// Counts processed frames for ExecutePlotTaskAsyncWithDefaultProgress only. That method
        /// resets it to 0 at the start of each run and raises it once per frame that reaches
        /// EndPlot. Because the field is static, two overlapping runs would share it.
        /// </summary>
        static int plotCounter;
        /// <summary>
        /// Layer that holds the red preview numbers. DrawNumberPlotFramesOnLayer creates it and
        /// writes text to it; ClearPrivewDebugLayer erases the layer and its entities.
        /// </summary>
        private const string PreviewDebugLayerName = "EplotPreviewDebugLayer";

        /// <summary>
        /// Multiplies a frame's short side to get the label height. For example, a 420 x 297 frame
        /// has a short side of 297, which gives a text height of 178.2.
        /// </summary>
        private const double NumberTextHeightRatio = 0.6;// 字号 = 短边 * 0.6（可调）
        private const short PreviewDebugLayerColorIndex = 1; // 图层颜色索引：1=红
        /// <summary>
        /// After the base reload, calls RefreshLists with a fresh model-type PlotSettings so the
        /// validator re-reads the device and media lists from disk.
        /// </summary>
        public override void ReloadWithPrintCachingPapers()
        {
            base.ReloadWithPrintCachingPapers();
            PlotSettingsValidator validator = PlotSettingsValidator.Current;
            validator.RefreshLists(new PlotSettings(true));
        }

        public override void AddCustomPaper(List<PaperFrame>? papers)
        {
            //ZwCad等并不支持往图纸里添加图号和文本

        }


        public CadPlotter(PlotStrategy strategy) : base(strategy)
        {

        }


        public CadPlotter() : base()
        {

        }


        /// <summary>
        /// Returns the document for the export path. With no active document, it opens the file if
        /// it exists and otherwise returns null. If another drawing is active, it activates an
        /// already-open document of the same name or opens the file. If the active document already
        /// has that name, it returns it unchanged.
        /// </summary>
        public override object OpenDwg(ExportInfo exportInfo)
        {
            Document document = Application.DocumentManager.MdiActiveDocument;
            if (document == null)
            {
                if (File.Exists(exportInfo.DwgFileFullPath))
                {
                    document = Application.DocumentManager.Open(exportInfo.DwgFileFullPath, false);
                }

                // The event fires with the path even when the file was missing and null is
                // returned.
                OnDwgOpen?.Invoke(exportInfo.DwgFileFullPath);
                return document;
            }
            else
            {
                // The comparison is an exact string match on Document.Name. A path that differs
                // only in letter case or separator style counts as a different drawing.
                if (Application.DocumentManager.MdiActiveDocument.Name != exportInfo.DwgFileFullPath)
                {
                    if (File.Exists(exportInfo.DwgFileFullPath))
                    {
                        foreach (Document openDocument in Application.DocumentManager)
                        {
                            if (openDocument.Name == exportInfo.DwgFileFullPath)
                            {
                                // Activating an already-open document returns early, so OnDwgOpen
                                // is not raised on this path.
                                Application.DocumentManager.MdiActiveDocument = openDocument;
                                return Application.DocumentManager.MdiActiveDocument;
                            }

                        }

                        // The second argument false opens the file for editing, not read-only. If
                        // the file does not exist, the document variable still holds the
                        // previously active drawing, and that drawing is returned.
                        document = Application.DocumentManager.Open(exportInfo.DwgFileFullPath, false);
                    }

                }

            }


            OnDwgOpen?.Invoke(exportInfo.DwgFileFullPath);
            return document;
        }


        /// <summary>
        /// Same lookup as the ExportInfo overload, keyed by a bare path: it activates a matching
        /// open document, opens the file, or returns the active document or null.
        /// </summary>
        public override object OpenDwg(string filePath)
        {
            Document document = Application.DocumentManager.MdiActiveDocument;
            if (document == null)
            {
                if (File.Exists(filePath))
                {
                    document = Application.DocumentManager.Open(filePath, false);
                }

                OnDwgOpen?.Invoke(filePath);
                return document;
            }
            else
            {
                // Exact, case-sensitive name comparison. The same drawing under a differently
                // cased path is opened again instead of reused.
                if (Application.DocumentManager.MdiActiveDocument.Name != filePath)
                {
                    if (File.Exists(filePath))
                    {
                        foreach (Document openDocument in Application.DocumentManager)
                        {
                            if (openDocument.Name == filePath)
                            {
                                Application.DocumentManager.MdiActiveDocument = openDocument;
                                return Application.DocumentManager.MdiActiveDocument;
                            }

                        }

                        document = Application.DocumentManager.Open(filePath, false);
                    }

                }

            }


            OnDwgOpen?.Invoke(filePath);
            return document;
        }

        //保证当前打开的DWG图纸还是本体，如果将本体关闭，那么自动打开本体
        public override bool OpenDwgFileToMdiActiveDocument(string FilePath)
        {
            // Keeps the given drawing as the working document. It returns true when the drawing is
            // already active, was activated, or was opened. It returns false only when the file
            // does not exist and the path is not already the active document.
            if (Application.DocumentManager.MdiActiveDocument == null)
            {
                if (File.Exists(FilePath))
                {
                    Application.DocumentManager.Open(FilePath, false);
                    return true;
                }
                return false;
            }
            else

            {
                // When the active document already has this exact name, nothing is opened and the
                // method reports true.
                if (Application.DocumentManager.MdiActiveDocument.Name != FilePath)
                {
                    if (File.Exists(FilePath))
                    {
                        foreach (Document openDocument in Application.DocumentManager)
                        {
                            if (openDocument.Name == FilePath)
                            {
                                Application.DocumentManager.MdiActiveDocument = openDocument;
                                return true;
                            }

                        }

                        // The drawing is opened only after no open document with the same name was
                        // found, which avoids opening a second copy.
                        Application.DocumentManager.Open(FilePath, false);
                        return true;

                    }
                }
                else
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Closes every open document whose Name equals the path, discarding unsaved changes, then
        /// disposes it. Documents under other names are left alone.
        /// </summary>
        public override void CloseDwgDocument(string filePath)
        {
            foreach (Document document in Application.DocumentManager)
            {
                if (document.Name == filePath)
                {
                    // CloseAndDiscard drops unsaved edits; a caller that needs the changes must
                    // save before calling.
                    document.CloseAndDiscard();
                    document.Dispose();

                }
            }
        }


        /// <summary>
        /// Exact Name match against every open document; true on the first match.
        /// </summary>
        public override bool IsDwgOpen(string filePath)
        {
            foreach (Document document in Application.DocumentManager)
            {
                if (document.Name == filePath)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Marks PlotState as running for the duration of ExecutePlotTask. The finally block clears
        /// the flag even when the plot throws. In that case the exception message is logged and 0
        /// is returned, because plottedCount is assigned only after the call completes.
        /// </summary>
        public override int MdiActiveDocumentCustomPlotPDFWithEditorTitle(List<PlotFrameInfo> frames, string title)
        {
            int plottedCount = 0;
            try
            {
                Document document = Application.DocumentManager.MdiActiveDocument;
                Singleton<PlotState>.Instance.IsRunningPlot = true;
                plottedCount = ExecutePlotTask(frames, document, title);
                Singleton<PlotState>.Instance.IsRunningPlot = false;
            }
            catch (System.Exception ex)
            {
                Singleton<Logger>.Instance.Error(ex.Message);
            }
            finally
            {
                Singleton<PlotState>.Instance.IsRunningPlot = false;
            }


            return plottedCount;
        }

        // 关闭图纸文档
        public override void CloseDwg(object document)
        {
            // A non-Document argument becomes null here, and reading its Name then throws.
            Document closingDocument = document as Document;
            // Name is read before the close, while the document still exists.
            string closingName = closingDocument.Name;

            // Unsaved changes are discarded; the close is not saved.
            closingDocument.CloseAndDiscard();

            // Listeners get the name captured before the close, because the closed document's
            // properties may no longer be readable.
            OnDwgClosed?.Invoke(closingName);
        }


        /// <summary>
        /// Base device name. Callers append ".pc5" to form the plot configuration name
        /// "Zcad_Eplot.pc5" used by every plot and by the paper list query.
        /// </summary>
        public override string GetDeviceName()
        {
            return "Zcad_Eplot";
        }

        /// <summary>
        /// Returns the Id of the PaperFrame chosen by FindBestMatchPaper. For papers built by
        /// GetDeviceRecordPaperFrameDic, that Id is the canonical media name.
        /// </summary>
        public override string GetDevicePaperMediaNames(PlotFrame plotFrame)
        {
            return FindBestMatchPaper(plotFrame).Id;
        }

        /// <summary>
        /// Builds the paper list from the Eplot pc5. A page setup named "Zcad_Eplot_PageSetupTest"
        /// is added to the drawing's dictionary on the first call, reused on later ones, and
        /// committed. Only media whose local
        /// name contains "Eplot_" and has a "W x H 毫米" size are kept. They are keyed by canonical
        /// name and parsed with the invariant culture.
        /// </summary>
        public override Dictionary<string, PaperFrame> GetDeviceRecordPaperFrameDic()
        {
            // Refreshes the device lists first, so media just added to the device file show up in
            // the list read below.
            RefreshPaperLibsList();
            Document document = Application.DocumentManager.MdiActiveDocument;

            Database database = document.Database;
            PlotSettingsValidator psv = PlotSettingsValidator.Current;

            PlotSettings ps = null;

            // The lock lets this method write the page setup from outside a command. It is held
            // until the paper dictionary is returned.
            using (document.LockDocument())
            {
                //输出为pdf的功能并不吃图纸命名，而Eplot丰富的图纸体系全部基于.pc5的ctb样式表文件，为保证能正常输出pdf，所有图纸命名保持统一再.pc5文件里已被视为前置条件。

                using (Transaction acTrans = database.TransactionManager.StartTransaction())
                {
                    LayoutManager layoutManager = LayoutManager.Current;
                    // The current layout is the source whose settings are copied into the page
                    // setup.
                    Layout lo = acTrans.GetObject(layoutManager.GetLayoutId(layoutManager.CurrentLayout), OpenMode.ForWrite) as Layout;

                    DBDictionary plotSettingsDic = acTrans.GetObject(database.PlotSettingsDictionaryId, OpenMode.ForRead) as DBDictionary;
                    bool pageSetupExists = plotSettingsDic.Contains("Zcad_Eplot_PageSetupTest");
                    // Reuses the stored page setup, opened for write, or creates a new one whose
                    // model type matches the current layout. A drawing therefore never gets more
                    // than one setup of this name from this method.
                    PlotSettings plSet = pageSetupExists ? acTrans.GetObject(plotSettingsDic.GetAt("Zcad_Eplot_PageSetupTest"), OpenMode.ForWrite) as PlotSettings : new PlotSettings(lo.ModelType);
                    // CopyFrom overwrites the setup with the layout's current plot settings on
                    // every call, so earlier values do not carry over.
                    plSet.CopyFrom(lo);
                    plSet.PlotSettingsName = "Zcad_Eplot_PageSetupTest";

                    // Only a newly created setup is added to the dictionary and to the
                    // transaction. An existing one is already in the database and would fail or
                    // duplicate if added again.
                    if (!pageSetupExists)
                    {
                        plSet.AddToPlotSettingsDictionary(database);

                        acTrans.AddNewlyCreatedDBObject(plSet, true);
                    }

                    ps = plSet;

                    // Points the setup at "Zcad_Eplot.pc5" with no media name. RefreshLists then
                    // makes the canonical media list below belong to that device.
                    psv.SetPlotConfigurationName(ps, GetDeviceName() + ".pc5", null);
                    psv.RefreshLists(ps);
                    // Committing keeps the page setup in the drawing. The ps reference is used
                    // after the transaction only to query media names through the validator.
                    acTrans.Commit();


                }

                #region["获取Dwg的官方图纸命名列表"]
                // The media names come from the device set on ps, not from the layout's original
                // device.
                StringCollection canonicalMediaNames = psv.GetCanonicalMediaNameList(
                    ps);



                Dictionary<string, PaperFrame> paperFrames = new Dictionary<string, PaperFrame>();
                foreach (string canonicalName in canonicalMediaNames)
                {

                    // Skips canonical names already added, so a repeated name keeps its first
                    // entry.
                    if (!paperFrames.ContainsKey(canonicalName))
                    {
                        string localeName = psv.GetLocaleMediaName(ps, canonicalName);
                        // Only media whose display name contains "Eplot_" become papers; every
                        // other medium of the device is ignored.
                        if (localeName.Contains("Eplot_"))
                        {
                            // The pattern needs decimal numbers with a point, then " x ", then the
                            // unit 毫米. A local name containing "420.00 x 297.00 毫米" yields width
                            // 420.00 and height 297.00. A size written as "420 x 297" does not
                            // match, and that medium is dropped.
                            Match sizeMatch = Regex.Match(localeName, @"(\d+\.\d+) x (\d+\.\d+) (毫米)");
                            if (sizeMatch.Success)
                            {

                                // The invariant culture makes "." the decimal separator whatever
                                // the Windows regional settings are, so "420.00" never parses as
                                // 42000.
                                double tempWidth = double.Parse(sizeMatch.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);

                                double tempHeight = double.Parse(sizeMatch.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
                                Padding tempPadding = new Padding();//ZwCAD的图纸并无padding概念
                                // Each paper keeps the canonical name as its key and Id and the
                                // local name for display, with zero padding.
                                PaperFrame tempFrame = new PaperFrame(tempWidth, tempHeight, tempPadding, canonicalName, localeName);

                                paperFrames.Add(canonicalName, tempFrame);
                            }
                        }
                    }
                }

                #endregion

                return paperFrames;

            }
        }


        /// <summary>
        /// Analyses the whole drawing: null passed to ExtractPlotFrames means no selection limit.
        /// Handlers are attached only when set, and CleanUpAnalyse clears them afterwards, so a
        /// caller must assign them again before each analysis. Distinct drops frames that compare
        /// equal under PlotFrame's equality.
        /// </summary>
        public override List<PlotFrame> GetPlotFrameFormDwg(object document)
        {
            ViewportFrameExtractor frameExtractor = new ViewportFrameExtractor();

            if (OnGetPlotFrameStart != null)
                frameExtractor.BeforeExtraction += OnGetPlotFrameStart;

            if (OnGetPlotFrameEnd != null)
                frameExtractor.AfterExtraction += OnGetPlotFrameEnd;

            if (OnGetPlotFrameUpdate != null)
                frameExtractor.ProgressChanged += OnGetPlotFrameUpdate;


            var result = frameExtractor.ExtractPlotFrames(null);

            // Clears the handlers before the result is returned, even if the caller reuses this
            // plotter right away.
            CleanUpAnalyse();

            return result.Distinct().ToList();
        }

        /// <summary>
        /// Only the three synchronous handler fields are cleared. The async handlers assigned in
        /// the Async variants are left in place.
        /// </summary>
        private void CleanUpAnalyse()
        {
            // 清理事件订阅
            OnGetPlotFrameStart = null;
            OnGetPlotFrameEnd = null;
            OnGetPlotFrameUpdate = null;
        }



        public override void RemoveCustomPaper()
        {
            // Zcad不支持如上操作，也不支持Model Type


        }

        /// <summary>
        /// Calls Init again, which creates engines only for fields that are still null.
        /// </summary>
        public override void ResetPlotter()
        {
            this.Init();
        }

        public override void ExportActiveDocument()
        {
            Document document = Application.DocumentManager.MdiActiveDocument;

            ExportInfo exportInfo = new ExportInfo(
                Path.GetFileNameWithoutExtension(document.Name),
                document.Name,
                Singleton<Config>.Instance.DefaultPdfOutputPath);
        }

        /// <summary>
        /// Raises the begin event, then analyses the active document under a document lock and an
        /// open transaction. The current layout is opened for read only. Returning from inside the
        /// using blocks disposes the transaction without a commit, which writes nothing because
        /// nothing was changed.
        /// </summary>
        public override List<PlotFrame> GetPlotFrameFormActiveDocument()
        {
            OnAnalysedPlotFrameBegin?.Invoke();

            Document document = Application.DocumentManager.MdiActiveDocument;
            Database database;
            database = document.Database;

            // 锁定文档以提高性能
            using (document.LockDocument())
            {
                // The transaction stays open while the extractor runs, so objects it opens through
                // the transaction manager belong to it.
                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    LayoutManager layoutManager = LayoutManager.Current;
                    transaction.GetObject(layoutManager.GetLayoutId(layoutManager.CurrentLayout), OpenMode.ForRead);


                    //开启图纸配置管理

                    return GetPlotFrameFormDwg(document);
                }

            }
        }
        public override object GetCurrentMdiActiveDocument()
        {
            return Application.DocumentManager.MdiActiveDocument;
        }
        public override int MdiActiveDocumentCustomPlotPDF(List<PlotFrameInfo> frames)
        {
            int plottedCount = 0;
            try
            {
                Document document = Application.DocumentManager.MdiActiveDocument;
                Singleton<PlotState>.Instance.IsRunningPlot = true;
                plottedCount = ExecutePlotTask(frames, document);
                Singleton<PlotState>.Instance.IsRunningPlot = false;
            }
            catch (System.Exception ex)
            {
                Singleton<Logger>.Instance.Error(ex.Message);
            }
            finally
            {
                Singleton<PlotState>.Instance.IsRunningPlot = false;
            }


            return plottedCount;
        }

        /// <summary>
        /// Returns the full path-like Name of the active document, or null when no drawing is open.
        /// </summary>
        public override string GetCurrentDocumentFullName()
        {
            Document document = Application.DocumentManager.MdiActiveDocument;

            if (document == null)
            {
                return null;
            }


            return document.Name;
        }

        /// <summary>
        /// File name without folder or extension, trimmed. For example, "C:\\x\\Plan .dwg" gives
        /// "Plan". It is null when no drawing is open.
        /// </summary>
        public override string GetCurrentDocumentName()
        {
            Document document = Application.DocumentManager.MdiActiveDocument;

            if (document == null)
            {
                return null;
            }


            return Path.GetFileNameWithoutExtension(document.Name).Trim();
        }

        /// <summary>
        /// Moves the current view onto the frame. It switches layout when the frame names one,
        /// converts the corners with LocalPointToWorldPoint, centres the view on the frame and sets
        /// the view size to the frame's width and height times scale. Window selections and the
        /// plot window both depend on the view this leaves behind.
        /// </summary>
        public override void LookAt(PlotFrame plotFrame)
        {
            // Frames that carry a layout name switch to that layout first, so the view change
            // below applies to the right space.
            if (!string.IsNullOrEmpty(plotFrame.LayeroutName))
            {
                SwitchSpace(plotFrame!.LayeroutName!);
            }

            //ZwCad和Cad14在此有区别


            Extents2d worldExtents = (Extents2d)(LocalPointToWorldPoint(plotFrame));

            // Corners and centre of the converted frame. For a frame from (0,0) to (420,297), the
            // centre is (210,148.5).
            Point3d minPoint = new Point3d(worldExtents.MinPoint.X, worldExtents.MinPoint.Y, 0.0);
            Point3d maxPoint = new Point3d(worldExtents.MaxPoint.X, worldExtents.MaxPoint.Y, 0.0);
            Point3d center = new Point3d(0.5 * (worldExtents.MinPoint.X + worldExtents.MaxPoint.X), 0.5 * (worldExtents.MinPoint.Y + worldExtents.MaxPoint.Y), 0.0);
            double scale = 1.0;

            var document = Application.DocumentManager.MdiActiveDocument;
            Database database = document.Database;

            // CVPORT is read to tell paper space itself (value 1) from a model-space viewport
            // inside a layout.
            int cvport = Convert.ToInt32(Application.GetSystemVariable("CVPORT"));

            {
                // Only a degenerate frame whose corners are both at the origin falls back to
                // drawing extents: model extents in model space or in a layout viewport, and paper
                // extents in paper space.
                if (database.TileMode == true)
                {
                    if (minPoint.Equals(new Point3d()) && maxPoint.Equals(new Point3d()))
                    {
                        minPoint = database.Extmin;
                        maxPoint = database.Extmax;
                    }

                }
                else if (cvport == 1)
                {
                    if (minPoint.Equals(new Point3d()) && maxPoint.Equals(new Point3d()))
                    {
                        minPoint = database.Pextmin;
                        maxPoint = database.Pextmax;
                    }

                }
                else
                {
                    if (minPoint.Equals(new Point3d()) && maxPoint.Equals(new Point3d()))
                    {
                        minPoint = database.Extmin;
                        maxPoint = database.Extmax;
                    }

                }

                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    using (ViewTableRecord view = document.Editor.GetCurrentView())
                    {
                        Extents3d lineExtents;
                        // Same eye-to-world matrix as LocalPointToWorldPoint: plane of the view
                        // direction, moved to the target, turned by the negative twist.
                        Matrix3d matrix = Matrix3d.PlaneToWorld(view.ViewDirection);
                        matrix = Matrix3d.Displacement(view.Target - Point3d.Origin) * matrix;
                        matrix = Matrix3d.Rotation(-view.ViewTwist, view.ViewDirection, view.Target) * matrix;

                        // A frame not centred on the origin gets corners rebuilt around its centre
                        // at the current view size. The view size is replaced by the frame size
                        // further down.
                        if (!center.DistanceTo(Point3d.Origin).Equals(0.0))
                        {
                            minPoint = new Point3d(center.X - view.Width / 2, center.Y - view.Height / 2, 0.0);
                            maxPoint = new Point3d((view.Width / 2) + center.X, (view.Height / 2) + center.Y, 0.0);
                        }

                        // A temporary Line gives normalised extents from the two corners. It is
                        // never added to the database and is disposed right away.
                        using (Line line = new Line(minPoint, maxPoint))
                        {
                            lineExtents = new(line.GeometricExtents.MinPoint,
                                                line.GeometricExtents.MaxPoint);
                        }

                        // Aspect ratio of the current view, taken before the view size is changed.
                        double aspect = view.Width / view.Height;
                        matrix = matrix.Inverse();

                        double width;
                        double height;
                        Point2d centerPoint;
                        if (!center.DistanceTo(Point3d.Origin).Equals(0.0))
                        {
                            width = view.Width;
                            height = view.Height;
                            if (scale.Equals(0.0))
                                center = center.TransformBy(matrix);

                            centerPoint = new Point2d(center.X, center.Y);
                        }
                        else
                        {
                            width = lineExtents.MaxPoint.X - lineExtents.MinPoint.X;
                            height = lineExtents.MaxPoint.Y - lineExtents.MinPoint.Y;
                            centerPoint = new Point2d((lineExtents.MaxPoint.X + lineExtents.MinPoint.X) * .5,
                                              (lineExtents.MaxPoint.Y + lineExtents.MinPoint.Y) * .5);
                        }

                        if (width > height * aspect) height = width / aspect;

                        if (!scale.Equals(0.0))
                        {
                            // scale is 1.0, so the view becomes exactly the frame size. A 420 x
                            // 297 frame gives a view 297 high and 420 wide.
                            view.Height = plotFrame.Height * scale;
                            view.Width = plotFrame.Width * scale;
                        }

                        // Centres the view on the frame centre, or on the midpoint of the fallback
                        // extents, then applies it to the editor.
                        view.CenterPoint = centerPoint;
                        document.Editor.SetCurrentView(view);

                    }

                    transaction.Commit();
                }
            }

        }


        /// <summary>
        /// Same analysis as GetPlotFrameFormDwg but limited to the given objects. The argument must
        /// be a List&lt;ObjectId&gt;; any other type throws an InvalidCastException at the cast.
        /// </summary>
        public override List<PlotFrame> GetPlotFrameFormSelectObjectIds(object objectIds)
        {
            ViewportFrameExtractor frameExtractor = new ViewportFrameExtractor();

            if (OnGetPlotFrameStart != null)
                frameExtractor.BeforeExtraction += OnGetPlotFrameStart;

            if (OnGetPlotFrameEnd != null)
                frameExtractor.AfterExtraction += OnGetPlotFrameEnd;

            if (OnGetPlotFrameUpdate != null)
                frameExtractor.ProgressChanged += OnGetPlotFrameUpdate;

            // Extraction runs only over the selected ids, so frames drawn outside the selection
            // are not found.
            var result = frameExtractor.ExtractPlotFrames((List<ObjectId>)objectIds);

            CleanUpAnalyse();
            return result.Distinct().ToList();
        }

        /// <summary>
        /// Asks the user for two corners. A cancel at either prompt resets the editor and returns
        /// IsCancel true with no objects and no frame. Otherwise it normalises the corners into a
        /// frame, zooms to it, and window-selects inside it.
        /// </summary>
        public override SelectObjectIdsData GetSelectObjectIds(string prompt = "", bool crossing = true)
        {
            Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
            editor.WriteMessage("\n请框出打印范围:");
            // The optional prompt text is put in front of each message, such as "框选标准图框" from
            // GetFrameNameAndNoHeadless.
            PromptPointResult result1 = editor.GetPoint($"\n{prompt}选择框选范围的第一个点:");
            if (result1.Status != PromptStatus.OK)
            {
                this.ResetEditorState();
                return new SelectObjectIdsData(true, null, null);
            }
            Point3d firstCorner = result1.Value;

            PromptCornerOptions options = new($"\n{prompt}选择框选范围的对角点:", firstCorner);
            PromptPointResult? result2 = editor.GetCorner(options);
            if (result2.Status != PromptStatus.OK)
            {
                this.ResetEditorState();
                return new SelectObjectIdsData(true, null, null);
            }
            Point3d secondCorner = result2.Value;

            // Normalises the corners, so the user may pick them in any order.
            PlotFrame plotFrame = CreatePlotFrame(firstCorner, secondCorner);
            // The view is moved to the frame before selecting, because editor window selection
            // only finds what is on screen.
            this.LookAt(plotFrame);

            // Uses the caller's crossing flag: true also takes objects that only touch the window.
            object objectIds = this.GetObjectIdsInRectangle(plotFrame, crossing);
            this.ResetEditorState();
            return new SelectObjectIdsData(false, objectIds, plotFrame);
        }

        /// <summary>
        /// Writes a newline to the command line inside a short committed transaction; no database
        /// object is changed.
        /// </summary>
        public override void ResetEditorState()
        {
            Document document = Application.DocumentManager.MdiActiveDocument;
            Editor editor = document.Editor;

            using (Transaction tr = document.Database.TransactionManager.StartTransaction())
            {
                // 重置选择集状态
                editor.WriteMessage("\n");
                tr.Commit();
            }
        }
        /// <summary>
        /// Sorts the two picks into lower-left and upper-right corners. For example, p1 (100,50)
        /// and p2 (20,80) give (20,50) and (100,80).
        /// </summary>
        private PlotFrame CreatePlotFrame(Point3d p1, Point3d p2)
        {
            double minX = Math.Min(p1.X, p2.X);
            double maxX = Math.Max(p1.X, p2.X);
            double minY = Math.Min(p1.Y, p2.Y);
            double maxY = Math.Max(p1.Y, p2.Y);

            return new PlotFrame(
                new Core_Point2d(minX, minY), // 左下
                new Core_Point2d(maxX, maxY)  // 右上
            );
        }
        /// <summary>
        /// Returns a List&lt;ObjectId&gt; of entities in the frame. It is empty when the selection
        /// status is not OK, which includes an empty window.
        /// </summary>
        public override object GetObjectIdsInRectangle(PlotFrame plotFrame, bool crossing = false)
        {
            // 创建选择框
            Point3d bottomLeft = new Point3d(plotFrame.LeftBottomPoint.X, plotFrame.LeftBottomPoint.Y, 0);
            Point3d topRight = new Point3d(plotFrame.RightTopPoint.X, plotFrame.RightTopPoint.Y, 0);

            Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;

            List<ObjectId> objectCollection = new List<ObjectId>();
            PromptSelectionResult selectionResult;

            // A crossing window takes any entity touching the box; a plain window only takes
            // entities fully inside it.
            if (crossing)
            {
                selectionResult = editor.SelectCrossingWindow(bottomLeft, topRight);
            }
            else
            {
                selectionResult = editor.SelectWindow(bottomLeft, topRight);
            }

            if (selectionResult.Status == PromptStatus.OK)
            {
                SelectionSet selectionSet = selectionResult.Value;

                objectCollection.AddRange(selectionSet.GetObjectIds());
            }

            return objectCollection;
        }
        /// <summary>
        /// Turns text objects into one string. It reads DBText (which includes attribute
        /// references) and MText plain text, sorts by position, drops lines containing "图纸名称",
        /// removes repeated strings keeping the first, and joins them with no separator. For
        /// example, "A" at (0,10), "B" at (5,10) and "C" at (0,0) give "ABC" by default.
        /// </summary>
        public override string GetTextFromObjectId(List<TextWorldPositionData> textData, bool sortByXFirst = false)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;

            Editor acEd = acDoc.Editor;

            List<KeyValuePair<Core_Point2d, string>> positionedTexts = new List<KeyValuePair<Core_Point2d, string>>();

            using (Transaction acTrans = acDoc.Database.TransactionManager.StartTransaction())
            {
                try
                {
                    // Null input returns an empty string before any sorting.
                    if (textData == null)
                    {
                        return string.Empty;
                    }

                    foreach (TextWorldPositionData tempData in textData)
                    {
                        // TextObj must be an Entity or the cast throws; the catch then reports the
                        // error, and the texts gathered so far are still sorted and returned.
                        Entity tempEntity = (Entity)tempData.TextObj;
                        if (tempEntity is DBText)
                        {
                            DBText dBText = (DBText)tempEntity;
                            positionedTexts.Add(new KeyValuePair<Core_Point2d, string>(tempData.WorldPosition, dBText.TextString));
                        }
                        else if (tempEntity is MText)
                        {
                            MText mText = (MText)tempEntity;
                            // MText.Text gives the text without formatting codes, unlike Contents.
                            positionedTexts.Add(new KeyValuePair<Core_Point2d, string>(tempData.WorldPosition, mText.Text));
                        }
                    }

                }
                catch (System.Exception ex)
                {
                    acEd.WriteMessage("\n错误: " + ex.Message);
                }
            }



            // Column order: right-most first, and top to bottom within equal X. For example,
            // (10,5), (10,9) and (0,9) come out as (10,9), (10,5), (0,9).
            if (sortByXFirst)
            {
                positionedTexts = positionedTexts
                .OrderByDescending(kvp => kvp.Key.X)
                .ThenByDescending(kvp => kvp.Key.Y)
                .ToList();
            }
            else
            {
                // Reading order: top row first, and left to right within equal Y.
                positionedTexts = positionedTexts
                .OrderByDescending(kvp => kvp.Key.Y)
                .ThenBy(kvp => kvp.Key.X)
                .ToList();
            }


            string joinedText = string.Empty;

            List<string> texts = new List<string>();
            // 输出排序后的结果
            foreach (KeyValuePair<Core_Point2d, string> kvp in positionedTexts)
            {
                // The test runs on the trimmed text, and the trimmed text is what gets stored.
                if (!kvp.Value.Trim().Contains("图纸名称"))
                {
                    texts.Add(kvp.Value.Trim());
                }


            }

            // Distinct keeps the first occurrence, so text found twice by different passes of
            // GetTextObjectIdsInRectangle appears once.
            texts = texts.Distinct().ToList();
            foreach (string item in texts)
            {
                joinedText += item;
            }


            return joinedText;
        }

        /// <summary>
        /// Collects text in the frame in four passes. Pass one takes plain TEXT and MTEXT at their
        /// insertion points. Pass two takes attributes of block references whose position lies in
        /// the box. Pass three takes text inside block definitions, moved by the block transform.
        /// Pass four explodes every object fully inside the window that is not already listed. Text
        /// found by more than one pass may appear more than once.
        /// </summary>
        public override List<TextWorldPositionData> GetTextObjectIdsInRectangle(PlotFrame plotFrame, bool crossing = false)
        {
            // 创建选择框
            Point3d bottomLeft = new Point3d(
                plotFrame.LeftBottomPoint.X,
                plotFrame.LeftBottomPoint.Y,
                0);

            Point3d topRight = new Point3d(
                plotFrame.RightTopPoint.X,
                plotFrame.RightTopPoint.Y,
                0);



            Document acDoc = Application.DocumentManager.MdiActiveDocument;

            Editor acEd = acDoc.Editor;


            List<TextWorldPositionData> textDataList = new List<TextWorldPositionData>();

            #region["选择框内的文本和图块"]


            PromptSelectionResult selectionResult;

            // 按实体类型选择
            SelectionFilter textSelFilt = new(new TypedValue[]
            {
                new TypedValue((int)DxfCode.Start, "TEXT,MTEXT")
            });

            // The crossing flag only affects passes one to three; pass four always uses a plain
            // window.
            if (crossing)
            {
                selectionResult = acEd.SelectCrossingWindow(bottomLeft, topRight, textSelFilt);
            }
            else
            {
                selectionResult = acEd.SelectWindow(bottomLeft, topRight, textSelFilt);
            }


            if (selectionResult.Status == PromptStatus.OK)
            {

                SelectionSet selectionSet = selectionResult.Value;

                // 批量处理对象
                using (Transaction acTrans = acDoc.Database.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId objId in selectionSet.GetObjectIds())
                    {
                        // Positions use DBText.Position and MText.Location, so a text counts as
                        // inside by its insertion point, not its full extents.
                        Entity entity = acTrans.GetObject(objId, OpenMode.ForRead) as Entity;


                        if (entity is DBText)
                        {
                            DBText dbtext = entity as DBText;
                            textDataList.Add(new TextWorldPositionData(entity, new Core_Point2d(dbtext.Position.X, dbtext.Position.Y)));
                        }
                        else if (entity is MText)
                        {
                            MText mText = entity as MText;

                            textDataList.Add(new TextWorldPositionData(entity, new Core_Point2d(mText.Location.X, mText.Location.Y)));
                        }



                    }
                }
            }

            #endregion

            #region["图块属性"]


            SelectionFilter filter;
            PromptSelectionResult proRes;


            // Block references are selected a second time by themselves; their attributes are
            // tested against the box one by one.
            filter = new SelectionFilter(new TypedValue[]
            {
                new TypedValue((int)DxfCode.Start, "INSERT")
            });
            if (crossing)
            {
                proRes = acEd.SelectCrossingWindow(bottomLeft, topRight, filter);
            }
            else
            {
                proRes = acEd.SelectWindow(bottomLeft, topRight, filter);
            }


            if (proRes.Status == PromptStatus.OK)
            {
                foreach (var item in proRes.Value.GetObjectIds())
                {
                    using (Transaction trans = acDoc.Database.TransactionManager.StartTransaction())
                    {
                        BlockReference blkRef = trans.GetObject(item, OpenMode.ForRead) as BlockReference;
                        if (blkRef != null)
                        {
                            // 有些块设置的比较宽,它的属性不一定在它的点范围内
                            foreach (ObjectId id in blkRef.AttributeCollection)
                            {
                                AttributeReference attRef = trans.GetObject(id, OpenMode.ForRead) as AttributeReference;
                                if (attRef != null)
                                {
                                    // Inclusive bounds test, so an attribute exactly on the frame
                                    // edge is kept.
                                    if (bottomLeft.X <= attRef.Position.X && attRef.Position.X <= topRight.X && bottomLeft.Y <= attRef.Position.Y && attRef.Position.Y <= topRight.Y)
                                    {
                                        textDataList.Add(new TextWorldPositionData(attRef, new Core_Point2d(attRef.Position.X, attRef.Position.Y)));

                                    }

                                }
                            }

                        }
                    }
                }




            }
            #endregion

            #region"图块内部使用缩放功能导致的文本无法读取的问题"

            // The same block references are selected again, this time to read text stored in their
            // definitions.
            filter = new SelectionFilter(new TypedValue[]
                {
                    new TypedValue((int)DxfCode.Start, "INSERT")
                });

            if (crossing)
            {
                proRes = acEd.SelectCrossingWindow(bottomLeft, topRight, filter);
            }
            else
            {
                proRes = acEd.SelectWindow(bottomLeft, topRight, filter);
            }
            if (proRes.Status == PromptStatus.OK)
            {
                foreach (var item in proRes.Value.GetObjectIds())
                {
                    using (Transaction trans = acDoc.Database.TransactionManager.StartTransaction())
                    {
                        BlockReference blkRef = trans.GetObject(item, OpenMode.ForRead) as BlockReference;

                        if (blkRef != null)
                        {
                            // BlockTransform maps definition coordinates to the drawing. For a
                            // block inserted at (1000,0) with scale 2, a text at (10,5) in the
                            // definition lands at (1020,10).
                            Matrix3d blockTransform = blkRef.BlockTransform;
                            BlockTableRecord btr = trans.GetObject(blkRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;



                            foreach (ObjectId id in btr)
                            {
                                DBObject obj = trans.GetObject(id, OpenMode.ForRead);

                                if (obj is DBText)
                                {
                                    DBText dbtext = obj as DBText;
                                    // The stored position is the transformed one, but the stored
                                    // object is the definition's own text, so every insert of the
                                    // block adds the same object again.
                                    Point3d position = dbtext.Position.TransformBy(blockTransform);

                                    if (bottomLeft.X <= position.X && position.X <= topRight.X && bottomLeft.Y <= position.Y && position.Y <= topRight.Y)
                                    {
                                        textDataList.Add(new TextWorldPositionData(dbtext, new Core_Point2d(position.X, position.Y)));

                                    }
                                }

                                else if (obj is MText)
                                {
                                    MText mText = obj as MText;


                                    Point3d position = mText.Location.TransformBy(blockTransform);

                                    if (bottomLeft.X <= position.X && position.X <= topRight.X && bottomLeft.Y <= position.Y && position.Y <= topRight.Y)
                                    {
                                        textDataList.Add(new TextWorldPositionData(mText, new Core_Point2d(position.X, position.Y)));

                                    }

                                }

                            }
                        }

                    }
                }
            }


            #endregion

            #region--嵌套继承块中的嵌套文本1.0--

            // Pass four uses a plain window with no filter, so it sees every entity type fully
            // inside the frame.
            selectionResult = acEd.SelectWindow(bottomLeft, topRight);

            if (selectionResult.Status == PromptStatus.OK)
            {

                SelectionSet selectionSet = selectionResult.Value;

                ObjectId[] objectIds = selectionSet.GetObjectIds();


                // 批量处理对象
                using (Transaction acTrans = acDoc.Database.TransactionManager.StartTransaction())
                {
                    for (int i = 0; i < objectIds.Length; i++)
                    {
                        ObjectId objId = objectIds[i];
                        // Skips ids already taken by pass one or two. Block references are never
                        // stored themselves, so they are still exploded here.
                        if (textDataList.Any(existing => ((Entity)existing.TextObj).ObjectId == objId))
                        {
                            continue;
                        }
                        Entity entity = acTrans.GetObject(objId, OpenMode.ForRead) as Entity;
                        DBObjectCollection entitySet = new();
                        try
                        {
                            // Explode returns new in-memory entities already placed in drawing
                            // coordinates. Entities that cannot be exploded throw, and the empty
                            // catch skips them.
                            entity.Explode(entitySet);
                            foreach (object obj in entitySet)
                            {
                                if (obj is DBText)
                                {
                                    DBText dbtext = obj as DBText;
                                    textDataList.Add(new TextWorldPositionData(dbtext, new Core_Point2d(dbtext.Position.X, dbtext.Position.Y)));
                                }
                                else if (obj is MText)
                                {
                                    MText mText = obj as MText;
                                    textDataList.Add(new TextWorldPositionData(mText, new Core_Point2d(mText.Location.X, mText.Location.Y)));
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            #endregion

            return textDataList;
        }

        /// <summary>
        /// Copies the validator's plot style sheet names into a List in the order the validator
        /// gives.
        /// </summary>
        public override List<string> GetPlotStyleSheetList()
        {
            StringCollection styleSheets = PlotSettingsValidator.Current.GetPlotStyleSheetList();
            List<string> styleSheetNames = new();
            foreach (string item in styleSheets)
            {
                styleSheetNames.Add(item);
            }
            return styleSheetNames;
        }
        /// <summary>
        /// Lets the user window-select exactly one standard frame and reads its name and number. A
        /// validated and saved row gives Success, and any other outcome gives HandlerFail.
        /// </summary>
        public override GetFrameNameAndNoHeadlessResultData GetFrameNameAndNoHeadless()
        {
            // Uses a plain window, so only entities fully inside the picked box are analysed.
            SelectObjectIdsData selectObjectIdsData = this.GetSelectObjectIds("框选标准图框", false);
            if (selectObjectIdsData.IsCancel)
            {
                return new GetFrameNameAndNoHeadlessResultData(Enum_Type_GetFrameNameAndNoHeadlessResultDataCode.Cancel, "", "");
            }
            List<PlotFrame> selectPlotFrames = this.GetPlotFrameFormSelectObjectIds(selectObjectIdsData.SelectObjects);
            // Zero frames also return the MultipleSelectionsMade code, because any count other
            // than one is rejected here.
            if (selectPlotFrames.Count != 1)
            {
                return new GetFrameNameAndNoHeadlessResultData(Enum_Type_GetFrameNameAndNoHeadlessResultDataCode.MultipleSelectionsMade, "", "");
            }
            // Only the first row of the converter's result is used; with one frame there is one
            // row.
            RowPlotData rowPlotData = new PlotFrameBusinessHeadLessConverter(this).GetRowPlotData(selectPlotFrames)[0];
            FrameHandler frameHandler = new FrameHandler(this);
            // Saving happens only after validation passes, because || stops at the first failure.
            if (!frameHandler.ValidateSelectedRow(rowPlotData) || !frameHandler.SaveFrameNameAndNoJson(rowPlotData))
            {
                return new GetFrameNameAndNoHeadlessResultData(Enum_Type_GetFrameNameAndNoHeadlessResultDataCode.HandlerFail, "", "");
            }
            else
            {
                return new GetFrameNameAndNoHeadlessResultData(Enum_Type_GetFrameNameAndNoHeadlessResultDataCode.Success, frameHandler.GetFrameName(rowPlotData), frameHandler.GetFrameNo(rowPlotData));
            }
        }
        public override void RefreshPaperLibsList()
        {

            PlotSettingsValidator psv = PlotSettingsValidator.Current;
            psv.RefreshLists(new PlotSettings(true));

        }
        /// <summary>
        /// Returns the name of the block table record behind the current layout. Model space and
        /// each layout have their own record.
        /// </summary>
        public override string GetCurrentPlotSpace()
        {
            string result = string.Empty;
            Document document = Application.DocumentManager.MdiActiveDocument;

            Database database = document.Database;

            using (Transaction tr = document.Database.TransactionManager.StartTransaction())
            {
                string currentLayoutName = LayoutManager.Current.CurrentLayout;

                ObjectId currentLayoutId = new();
                ObjectId blkrecId = database.BlockTableId;

                // ObjectId.GetObject opens through the top transaction, which is the one started
                // above.
                BlockTable blkTab = blkrecId.GetObject(OpenMode.ForRead) as BlockTable;

                foreach (ObjectId id in blkTab)
                {

                    BlockTableRecord blk = (BlockTableRecord)id.GetObject(OpenMode.ForRead);

                    if (blk.IsLayout)
                    {

                        blkrecId = blk.LayoutId;

                        Layout lo = (Layout)blkrecId.GetObject(OpenMode.ForRead);

                        // Layout names are matched with an ordinal comparison. If no layout
                        // matches, currentLayoutId stays the default id, and the lookup that
                        // follows throws.
                        if (lo.LayoutName.CompareTo(currentLayoutName) == 0)
                        {

                            currentLayoutId = blk.LayoutId;

                            break;

                        }

                    }

                }

                // Follows the layout back to its block table record to read that record's name.
                blkrecId = (currentLayoutId.GetObject(OpenMode.ForRead) as Layout).BlockTableRecordId;


                result = (blkrecId.GetObject(OpenMode.ForRead) as BlockTableRecord).Name;//返回的就是当前块及当前块定义对象
                tr.Commit();
            }
            return result;
        }
        /// <summary>
        /// Lists the names of layouts found through layout block table records, in block table
        /// order, skipping null and erased ids.
        /// </summary>
        public override List<string> GetAllLayoutNames()
        {
            List<string> layoutNames = new List<string>();

            Database acCurDb;
            acCurDb = Application.DocumentManager.MdiActiveDocument.Database;

            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable acBlkTbl;
                acBlkTbl = acTrans.GetObject(
                                        acCurDb.BlockTableId,
                                        OpenMode.ForRead) as BlockTable;

                Layout acLay = null;

                // Test each block in the block table
                foreach (ObjectId acObjId in acBlkTbl)
                {
                    // Only non-null & non erased block table records
                    if (!acObjId.IsNull && !acObjId.IsErased)
                    {
                        BlockTableRecord acBlkTblRec;

                        acBlkTblRec = acTrans.GetObject(acObjId,
                                                        OpenMode.ForRead) as BlockTableRecord;

                        // Only layouts are of interest
                        if (acBlkTblRec != null)
                        {
                            // Only records flagged as layouts lead to a Layout object; ordinary
                            // block definitions are ignored.
                            if (acBlkTblRec.IsLayout)
                            {
                                acLay = acTrans.GetObject(acBlkTblRec.LayoutId, OpenMode.ForRead) as Layout;
                                if (acLay != null)
                                {
                                    BlockTableRecord layoutRecord = acTrans.GetObject(acLay.BlockTableRecordId, OpenMode.ForRead) as BlockTableRecord;

                                    if (layoutRecord != null)
                                    {

                                        layoutNames.Add(acLay.LayoutName);
                                    }



                                }
                            }
                        }
                    }
                }

                acTrans.Commit();
            }

            return layoutNames;
        }


        /// <summary>
        /// Switches between model space and layouts under a document lock. "Model" is matched in
        /// any letter case and set as "MODEL". Other names are set as given and followed by a Regen
        /// so the new layout is drawn.
        /// </summary>
        public override void SwitchSpace(string layoutName)
        {
            Document document = Application.DocumentManager.MdiActiveDocument;
            Database database = document.Database;
            LayoutManager layoutManager = LayoutManager.Current;


            using (document.LockDocument())
            {

                // Converting both sides to upper case makes "model" and "MODEL" match as well.
                if (layoutName.ToUpper() == "Model".ToUpper())
                {
                    layoutManager.CurrentLayout = "Model".ToUpper();
                }


                else
                {
                    // A layout switch runs in a transaction and then regenerates so the layout's
                    // contents are shown.
                    using (Transaction tr = database.TransactionManager.StartTransaction())
                    {
                        layoutManager.CurrentLayout = layoutName;
                        document.Editor.Regen();
                        tr.Commit();
                    }
                }


            }
        }

        public override string GetCurrentLayoutName()
        {
            return LayoutManager.Current.CurrentLayout;
        }

        public override string GetOutPutFileExtension()
        {
            return "pdf";
        }


        /// <summary>
        /// Lists plot devices other than "None". Names containing ".PC5" in any case are included
        /// only when includePc5 is true. For example, {"None", "Zcad_Eplot.pc5", "X.pc3"} gives
        /// {"X.pc3"}, or {"Zcad_Eplot.pc5", "X.pc3"} with the flag.
        /// </summary>
        public override List<string> GetAllPlotterNames(bool includePc5 = false)
        {
            Database acCurDb = Application.DocumentManager.MdiActiveDocument.Database;

            List<string> plotterNames = new();

            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                LayoutManager layoutManager = LayoutManager.Current;
                tr.GetObject(layoutManager.GetLayoutId(layoutManager.CurrentLayout), OpenMode.ForRead);

                // Case-insensitive checks, so "none" and ".Pc5" are treated the same as their
                // upper-case forms.
                foreach (string value in PlotSettingsValidator.Current.GetPlotDeviceList())
                {
                    if (value.ToUpper() != "NONE")
                    {
                        if (value.ToUpper().Contains(".PC5"))
                        {
                            if (includePc5 == true)
                            {
                                plotterNames.Add(value);
                            }
                        }
                        else
                        {
                            plotterNames.Add(value);
                        }



                    }
                }
                tr.Commit();
            }

            return plotterNames;
        }

        // 获取指定名称绘图仪的图纸列表
        public override PlotterContent GetPlotterContent(string plotterName)
        {
            // The check uses GetAllPlotterNames without ".pc5" devices, so asking for such a
            // device returns null.
            if (!GetAllPlotterNames().Any(value => value == plotterName))
            {
                return null;
            }
            Document doc = Application.DocumentManager.MdiActiveDocument;

            Database acCurDb = doc.Database;

            PlotSettingsValidator pv = PlotSettingsValidator.Current;

            PlotSettings ps = null;


            using (doc.LockDocument())
            {

                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    LayoutManager layoutManager = LayoutManager.Current;
                    Layout lo =
                        acTrans.GetObject(layoutManager.GetLayoutId(layoutManager.CurrentLayout),
                        OpenMode.ForWrite) as Layout;

                    // The temporary settings object is copied from the current layout and never
                    // added to the database; it exists only to query media lists.
                    PlotSettings plSet = new PlotSettings(lo.ModelType);

                    plSet.CopyFrom(lo);



                    ps = plSet;

                    pv.SetPlotConfigurationName(ps, plotterName, null);

                    // Refreshing after setting the device makes the media list below belong to
                    // plotterName.
                    pv.RefreshLists(ps);
                    acTrans.Commit();

                }
            }

            #region"获取图纸列表"

            // Every canonical name is kept with its local name; unlike
            // GetDeviceRecordPaperFrameDic, nothing is filtered.
            StringCollection canonicalMediaNames =
                      pv.GetCanonicalMediaNameList(ps);

            List<PaperContent> paperlist = new();
            foreach (string mediaName in canonicalMediaNames)
            {
                string localName =
                    pv.GetLocaleMediaName(ps, mediaName);

                paperlist.Add(new PaperContent(mediaName, localName));



            }




            #endregion
            return new PlotterContent(plotterName, paperlist);
        }

        public override List<string> GetAllLayerNames()
        {
            Document document = Application.DocumentManager.MdiActiveDocument;
            Database database = document.Database;



            List<string> layerNames = new();

            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                LayerTable acLyrTbl;
                acLyrTbl = transaction.GetObject(database.LayerTableId,
                                                OpenMode.ForRead) as LayerTable;

                foreach (ObjectId acObjId in acLyrTbl)
                {
                    LayerTableRecord acLyrTblRec = transaction.GetObject(acObjId, OpenMode.ForRead) as LayerTableRecord;

                    layerNames.Add(acLyrTblRec.Name);
                }

                transaction.Commit();
            }

            return layerNames;
        }

        /// <summary>
        /// 获取绘图区域内所有图块的属性值 - 区分大小写
        /// </summary>
        /// <returns>属性字典（Tag - Value）</returns>
        public override Dictionary<string, string> GetBlockAttributesInPlotFrame(PlotFrame plotFrame)
        {


            // Uses a crossing window on INSERT entities, so any block touching the frame
            // contributes. When two blocks share a tag, the later one in selection order
            // overwrites the value.
            Document document = Application.DocumentManager.MdiActiveDocument;
            Database database = document.Database;
            Editor editor = document.Editor;


            Dictionary<string, string> attributes = new Dictionary<string, string>();

            // 创建选择框
            Point3d bottomLeft = new Point3d(
                plotFrame.LeftBottomPoint.X,
                plotFrame.LeftBottomPoint.Y,
                0);

            Point3d topRight = new Point3d(
                plotFrame.RightTopPoint.X,
                plotFrame.RightTopPoint.Y,
                0);

            // 按实体类型选择（图块参照）
            PromptSelectionResult selRes = editor.SelectCrossingWindow(
                 bottomLeft, topRight,
                new SelectionFilter(new[]
                {
                    new TypedValue((int)DxfCode.Start, "INSERT")
                })
            );

            // An empty or cancelled selection returns an empty dictionary.
            if (selRes.Status != PromptStatus.OK)
                return attributes;

            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                foreach (SelectedObject selObj in selRes.Value)
                {
                    if (selObj == null) continue;
                    BlockReference blkRef = transaction.GetObject(
                        selObj.ObjectId, OpenMode.ForRead) as BlockReference;

                    if (blkRef == null) continue;

                    // 获取所有属性
                    foreach (ObjectId attRefId in blkRef.AttributeCollection)
                    {
                        AttributeReference attRef = transaction.GetObject(
                            attRefId, OpenMode.ForRead) as AttributeReference;

                        if (attRef != null)
                        {
                            // The indexer assignment means duplicate tags replace each other
                            // instead of throwing as Add would.
                            attributes[attRef.Tag] = attRef.TextString;
                        }
                    }
                }
                transaction.Commit();
            }
            return attributes;
        }


        #region 复制旧方法

        /// <summary>
        /// Async form of GetPlotFrameFormActiveDocument. The document lock and transaction stay
        /// open across the await, until the extractor finishes.
        /// </summary>
        public override async Task<List<PlotFrame>> GetPlotFrameFormActiveDocumentAsync()
        {
            OnAnalysedPlotFrameBegin?.Invoke();

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db;
            db = doc.Database;

            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    LayoutManager lm = LayoutManager.Current;
                    _ = tr.GetObject(lm.GetLayoutId(lm.CurrentLayout), OpenMode.ForRead);

                    _ = PlotSettingsValidator.Current;

                    return await GetPlotFrameFormDwgAsync(doc);
                }

            }
        }

        /// <summary>
        /// Async handlers are assigned, not added, so each replaces anything already on the
        /// extractor. CleanUpAnalyse afterwards clears only the synchronous handlers.
        /// </summary>
        public override async Task<List<PlotFrame>> GetPlotFrameFormSelectObjectIdsAsync(object objectIds)
        {
            ViewportFrameExtractor frameExtractor = new ViewportFrameExtractor();
            if (OnGetPlotFrameStartAsync != null)
                frameExtractor.BeforeExtractionAsync = OnGetPlotFrameStartAsync;

            if (OnGetPlotFrameEndAsync != null)
                frameExtractor.AfterClusteringAsync = OnGetPlotFrameEndAsync;

            if (OnGetPlotFrameUpdateAsync != null)
                frameExtractor.ProgressReportedAsync = OnGetPlotFrameUpdateAsync;


            var result = await frameExtractor.ExtractPlotFramesAsync((List<ObjectId>)objectIds);

            CleanUpAnalyse();
            return result.Distinct().ToList();
        }

        /// <summary>
        /// Plots each frame as its own PDF through the "Zcad_Eplot.pc5" device and returns how many
        /// frames were written. A frame whose file generation threw ends its plot and is logged, not
        /// counted. When the mode is SinglePdfFile
        /// and more than one frame is given, the pages are merged afterwards and the folder of the
        /// first page is deleted.
        /// </summary>
        public override int ExecutePlotTask(List<PlotFrameInfo> frames, object document, string title = "(1-1)")
        {
            int plottedCount = 0;

            Document doc = document as Document;

            Database docDb;
            docDb = doc.Database;

            Enum_Type_PdfOutputMode outputMode = Singleton<Config>.Instance.PdfOutputMode;

            string outputFolder = Singleton<Config>.Instance.DefaultPdfOutputPath;

            int filesCount = frames.Count;


            // With separate pages and more than one frame, each file moves to the top of the
            // output folder and keeps its name. For example, "out\\Plan\\A1.pdf" with output
            // folder "out" becomes "out\\A1.pdf". A single frame keeps its path.
            if (outputMode == Enum_Type_PdfOutputMode.PagePerPdfFile && filesCount > 1)
            {
                foreach (PlotFrameInfo frameInfo in frames)
                {
                    string fileNameOriginal = Path.GetFileName(frameInfo.FileSavePath);
                    frameInfo.FileSavePath = Path.Combine(outputFolder, fileNameOriginal);
                }
            }



            using (doc.LockDocument())
            {
                using (Transaction acTrans = docDb.TransactionManager.StartTransaction())
                {
                    #region["写数据"]

                    # region "增加截取工作"

                    // Listeners get the frame list after any path rewrite and before plotting
                    // starts.
                    this.OnGetPlotFrameFormDwgComplete?.Invoke(frames);

                    #endregion

                    // Dialog title is the drawing name, ".dwg" and the title, such as "Plan.dwg
                    // (1-1)".
                    PlotProgressDialog plotProgressDialog = (PlotProgressDialog)this.plotStrategy.PlotProgressDialogStrategy.GetPlotProgressDialog(GetCurrentDocumentName() + ".dwg " + title, frames.Count);

                    // A fresh engine for each run replaces the static one.
                    PublishEngine = PlotFactory.CreatePublishEngine();

                    // 遍历每一行数据

                    for (int i = 0; i < frames.Count; i++)
                    {
                        PlotFrameInfo frameInfo = frames[i];

                        #region[检查任务是否已被手动终止]

                        // Either cancel button in the dialog sets the global shut flag. The flag
                        // also blocks the merge below and is not reset here.
                        if (plotProgressDialog.IsPlotCancelled || plotProgressDialog.IsSheetCancelled)
                        {
                            Singleton<ExportTaskShut>.Instance.TaskShut = true;
                        }

                        // Cancellation is checked before each frame, so a frame already started is
                        // finished first.
                        if (Singleton<ExportTaskShut>.Instance.TaskShut == true)
                        {

                            this.OnExecuteCancel?.Invoke(GetCurrentDocumentFullName());
                            break;
                        }



                        #endregion

                        // LookAt must run before the strategies, because LocalPointToWorldPoint
                        // reads the current view. The plot window is built from the view LookAt
                        // leaves.
                        LookAt(frameInfo.PlotFrame);



                        // The layout from the strategy feeds both the plot info and the plot
                        // settings below.
                        Layout lo = this.plotStrategy.LayoutStrategy.GetLayout(acTrans) as Layout;

                        PlotInfo pi = this.plotStrategy.PlotInfoStragtegy.GetPlotInfo(lo) as PlotInfo;

                        PlotSettings ps = this.plotStrategy.PlotSettingStragtegy.GetPlotSetting(lo) as PlotSettings;



                        object winRange = LocalPointToWorldPoint(frameInfo.PlotFrame);


                        // The strategy gets settings, window range and frame info; what it
                        // configures on the validator is up to the strategy.
                        PlotSettingsValidator psv = this.plotStrategy.PlotSettingValidatorStragtegy.GetPlotSettingValidator(ps, winRange, frameInfo) as PlotSettingsValidator;

                        #region["生成PDF逻辑"]
                        try
                        {
                            // Sets the device to "Zcad_Eplot.pc5" with the frame's Plotsize media
                            // and millimetre units, after the strategy step, so these values are
                            // the ones plotted.
                            psv.SetPlotConfigurationName(ps, (GetDeviceName() + ".pc5"), frameInfo.Plotsize);
                            psv.SetPlotPaperUnits(ps, PlotPaperUnit.Millimeters);



                            // The settings override the layout only for this plot; the layout
                            // itself is not changed here.
                            pi.OverrideSettings = ps;
                            this.plotStrategy.PlotInfoValidatorStragtgy.GetPlotInfoValidator(pi);
                            // Raised before the plot begins, with the target file and the
                            // zero-based index i.
                            OnExecuteStart?.Invoke(new PlotPdfProgressData(frameInfo.FileSavePath, frames.Count, i));

                            string documentName = doc.Name;



                            // BeginPlot and EndPlot pair up once per frame. A failed file
                            // generation ends the plot and goes on to the outer catch, which logs
                            // it; that frame is not counted.
                            PublishEngine.BeginPlot(plotProgressDialog, null);
                            try
                            {
                                using PlotPageInfo ppi = new PlotPageInfo();

                                this.plotStrategy.UpdatePlotProgressStrategy.UpdatePlotProgress(plotProgressDialog, frames.Count, i);

                                this.plotStrategy.PdfGenerationStrategy.FileGeneration(PublishEngine, pi, ppi, documentName, frameInfo.FileSavePath);

                                // Sheet progress in percent after this frame. For example, i = 1
                                // of 4 frames gives 50.
                                plotProgressDialog.SheetProgressPos = (int)(((i + 1) / (double)frames.Count) * 100);
                            }
                            catch
                            {
                                PublishEngine.EndPlot(null);
                                throw;
                            }


                            // Counted only after FileGeneration returned without throwing.
                            plottedCount += 1;

                            OnExportPdfEnd?.Invoke(new PlotPdfProgressData(frameInfo.FileSavePath, frames.Count, i));

                            // EndPlot comes after the count and the end event; the inner catch
                            // covers the failure path.
                            PublishEngine.EndPlot(null);

                        }
                        catch (System.Exception ex)
                        {
                            // Any failure for this frame, including errors from the device or
                            // paper settings, is logged by message only, and the loop moves on to
                            // the next frame.
                            Singleton<Logger>.Instance.Error(ex.Message);
                        }
                        #endregion

                    }
                    #region "如果选择了合并为一个PDF文件则开始执行合并逻辑"
                    // Merging runs only in SinglePdfFile mode, for more than one frame and no
                    // cancellation. The page list has every frame's path in frame order, including
                    // frames that failed.
                    if (outputMode == Enum_Type_PdfOutputMode.SinglePdfFile)
                    {
                        if (filesCount > 1 && Singleton<ExportTaskShut>.Instance.TaskShut == false)
                        {
                            try
                            {
                                List<string> pageFiles = frames.Select(x => x.FileSavePath).ToList();


                                PdfMerger pdfMerger = new PdfMerger();

                                string dwgName = "";
                                // The drawing name is read on the UI thread. Without a UI action
                                // it stays empty, and the merged file is named "_合并.pdf".
                                if (AbstractPlotter.InvokeUiThreadAction != null)
                                {
                                    AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() =>
                                    {
                                        dwgName = GetCurrentDocumentName();
                                    });
                                }




                                // Merged file sits in the output folder, such as
                                // "out\\Plan_合并.pdf".
                                string mergedPdfPath = Path.Combine(outputFolder, dwgName + "_合并.pdf");


                                pdfMerger.MergeFiles(pageFiles, mergedPdfPath);

                                //修改要求变为前置文件夹所有PDF都被删除

                                if (frames.Count > 0)
                                {
                                    // The folder of the first page is deleted with everything in
                                    // it, unless it is the output folder itself. Trailing slashes
                                    // are ignored in that comparison; for example, "out\\Plan" is
                                    // removed and "out\\" is kept.
                                    string firstFileDirStr = Path.GetDirectoryName(frames[0].FileSavePath);
                                    if (!String.IsNullOrEmpty(firstFileDirStr))
                                    {
                                        // 检查是否存在
                                        if (Directory.Exists(firstFileDirStr))
                                        {
                                            if (firstFileDirStr.TrimEnd('\\', '/') != outputFolder.TrimEnd('\\', '/'))
                                            {
                                                Directory.Delete(firstFileDirStr, recursive: true);

                                            }
                                        }
                                    }

                                }

                            }
                            catch (System.Exception ex)
                            {
                                Singleton<Logger>.Instance.Error($"[合并或清理失败]: {ex.Message}");
                            }
                        }
                    }
                    #endregion

                    // The dialog and engine are handed to the end strategy after the merge, so the
                    // dialog stays up while pages are merged.
                    this.plotStrategy.EndPlotStrategy.EndPlot(plotProgressDialog, PublishEngine, frames.Count);



                    #endregion
                    // Commits the transaction opened for the plot loop.
                    acTrans.Commit();
                }
            }
            return plottedCount;
        }

        public override async Task ExecutePlotTaskAsync(List<PlotFrameInfo> frames, object document)
        {
            Document doc = document as Document;


            Database docDb;
            docDb = doc.Database;

            Enum_Type_PdfOutputMode outputMode = Singleton<Config>.Instance.PdfOutputMode;

            string outputFolder = Singleton<Config>.Instance.DefaultPdfOutputPath;

            int filesCount = frames.Count;



            // Same path rewrite as ExecutePlotTask for separate pages.
            if (outputMode == Enum_Type_PdfOutputMode.PagePerPdfFile && filesCount > 1)
            {
                foreach (PlotFrameInfo frameInfo in frames)
                {
                    string fileNameOriginal = Path.GetFileName(frameInfo.FileSavePath);
                    frameInfo.FileSavePath = Path.Combine(outputFolder, fileNameOriginal);
                }
            }

            using (doc.LockDocument())
            {
                using (Transaction acTrans = docDb.TransactionManager.StartTransaction())
                {
                    #region["写数据"]
                    # region "增加截取工作"

                    this.OnGetPlotFrameFormDwgComplete?.Invoke(frames);

                    #endregion

                    // This variant shows no CAD progress dialog; progress goes only through the
                    // async callbacks.
                    PublishEngine = PlotFactory.CreatePublishEngine();


                    // The start callback is awaited while the document lock and transaction are
                    // held.
                    if (OnExecuteTaskStartAsync != null)
                    {
                        await OnExecuteTaskStartAsync();
                    }

                    int completedCount = 0;

                    // 遍历每一行数据
                    for (int i = 0; i < frames.Count; i++)
                    {
                        PlotFrameInfo frameInfo = frames[i];

                        #region[检查任务是否已被手动终止]

                        // Only the global flag can stop this loop; there is no dialog to cancel
                        // from.
                        if (Singleton<ExportTaskShut>.Instance.TaskShut == true)
                        {
                            if (OnExecuteCancel != null)
                            {
                                OnExecuteCancel(GetCurrentDocumentFullName());
                            }

                            break;
                        }



                        #endregion

                        // View changes, layout lookup and window range run on the UI thread.
                        // Without InvokeUiThreadAction, lo stays null and the window stays empty
                        // when they reach the strategies.
                        if (AbstractPlotter.InvokeUiThreadAction != null)
                        {
                            AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() => LookAt(frameInfo.PlotFrame));
                        }

                        Layout lo = null;

                        if (AbstractPlotter.InvokeUiThreadAction != null)
                        {
                            AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() => lo = this.plotStrategy.LayoutStrategy.GetLayout(acTrans) as Layout);
                        }

                        // The plot info and settings strategies run on the calling thread, using
                        // the layout fetched on the UI thread.
                        PlotInfo pi = this.plotStrategy.PlotInfoStragtegy.GetPlotInfo(lo) as PlotInfo;


                        PlotSettings ps = this.plotStrategy.PlotSettingStragtegy.GetPlotSetting(lo) as PlotSettings;


                        // Defaults to an empty extents; it is filled only through the UI thread
                        // action.
                        Extents2d winRange = new Extents2d();

                        if (AbstractPlotter.InvokeUiThreadAction != null)
                        {
                            AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() => winRange = (Extents2d)LocalPointToWorldPoint(frameInfo.PlotFrame));
                        }


                        PlotSettingsValidator psv = this.plotStrategy.PlotSettingValidatorStragtegy.GetPlotSettingValidator(ps, winRange, frameInfo) as PlotSettingsValidator;

                        // Times the whole frame, from settings to the end of the plot.
                        Stopwatch stopwatch = Stopwatch.StartNew();
                        bool succeeded = false;

                        #region["生成PDF逻辑"]
                        try
                        {
                            psv.SetPlotConfigurationName(ps, (GetDeviceName() + ".pc5"), frameInfo.Plotsize);
                            psv.SetPlotPaperUnits(ps, PlotPaperUnit.Millimeters);



                            pi.OverrideSettings = ps;
                            this.plotStrategy.PlotInfoValidatorStragtgy.GetPlotInfoValidator(pi);
                            OnExecuteStart?.Invoke(new PlotPdfProgressData(frameInfo.FileSavePath, frames.Count, i));
                            string documentName = doc.Name;

                            // The pre-update callback gets the frame's own Index, not the loop
                            // index i.
                            if (this.OnExecuteTaskPreUpdateAsync != null)
                            {
                                await OnExecuteTaskPreUpdateAsync(frameInfo.Index);
                            }

                            // No dialog is passed to the engine here.
                            PublishEngine.BeginPlot(null, null);

                            try
                            {
                                using (PlotPageInfo ppi = new PlotPageInfo())
                                {
                                    this.plotStrategy.PdfGenerationStrategy.FileGeneration(PublishEngine, pi, ppi, documentName, frameInfo.FileSavePath);
                                }
                            }
                            catch
                            {
                                // The plot is ended first, so the next frame can begin its own.
                                // The rethrow hands the failure to the outer catch. That catch
                                // logs it and continues, so the progress callback for that frame
                                // never fires and completedCount does not rise.
                                PublishEngine.EndPlot(null);
                                throw;
                            }

                            // Set only after file generation succeeded.
                            succeeded = true;

                            OnExportPdfEnd?.Invoke(new PlotPdfProgressData(frameInfo.FileSavePath, frames.Count, i));

                            PublishEngine.EndPlot(null);

                        }
                        catch (System.Exception ex)
                        {
                            Singleton<Logger>.Instance.Error(ex.Message);
                            // A failed frame skips the progress section and the update callback.
                            continue;
                        }
                        #endregion

                        #region"进度计算和UI显示"

                        //让进度条更新更加自然，从0%加到100%而不是从0跳到100%

                        completedCount++;

                        // Percent of frames that succeeded. For example, 3 successes out of 4
                        // frames gives 75. If any frame fails, the last reported value stays below
                        // 100.
                        int progress = (int)((completedCount / (double)frames.Count) * 100);

                        stopwatch.Stop();
                        int elapsedMilliseconds = (int)stopwatch.Elapsed.TotalMilliseconds;

                        #endregion
                        //执行后续任务
                        if (OnExecuteTaskUpdateAsync != null)
                        {
                            // Reports progress, the frame Index, elapsed milliseconds and the
                            // success flag.
                            await OnExecuteTaskUpdateAsync(progress, frameInfo.Index, elapsedMilliseconds, succeeded);
                        }

                    }

                    // No end strategy runs on this path, so the engine is released here.
                    PublishEngine.Dispose();

                    // The completion callback runs before the merge, so listeners are told before
                    // the merged PDF exists.
                    if (OnExecuteTaskCompleteAsync != null)
                    {
                        await OnExecuteTaskCompleteAsync();
                    }

                    #region "如果选择了合并为一个PDF文件则开始执行合并逻辑"
                    // Same merge and folder cleanup as ExecutePlotTask, awaited through
                    // MergeFilesAsync.
                    if (outputMode == Enum_Type_PdfOutputMode.SinglePdfFile)
                    {
                        if (filesCount > 1 && Singleton<ExportTaskShut>.Instance.TaskShut == false)
                        {
                            try
                            {
                                List<string> pageFiles = frames.Select(x => x.FileSavePath).ToList();


                                PdfMerger pdfMerger = new PdfMerger();

                                string dwgName = "";
                                if (AbstractPlotter.InvokeUiThreadAction != null)
                                {
                                    AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() =>
                                    {
                                        dwgName = GetCurrentDocumentName();
                                    });
                                }




                                string mergedPdfPath = Path.Combine(outputFolder, dwgName + "_合并.pdf");

                                await pdfMerger.MergeFilesAsync(pageFiles, mergedPdfPath);

                                //修改要求变为前置文件夹所有PDF都被删除

                                if (frames.Count > 0)
                                {
                                    string firstFileDirStr = Path.GetDirectoryName(frames[0].FileSavePath);
                                    if (!String.IsNullOrEmpty(firstFileDirStr))
                                    {
                                        // 检查是否存在
                                        if (Directory.Exists(firstFileDirStr))
                                        {
                                            if (firstFileDirStr.TrimEnd('\\', '/') != outputFolder.TrimEnd('\\', '/'))
                                            {
                                                Directory.Delete(firstFileDirStr, recursive: true);

                                            }
                                        }
                                    }

                                }

                            }
                            catch (System.Exception ex)
                            {
                                Singleton<Logger>.Instance.Error($"[合并或清理失败]: {ex.Message}");
                            }
                        }
                    }
                    #endregion


                    #endregion
                    acTrans.Commit();
                }
            }
        }
        /// <summary>
        /// This variant combines the CAD progress dialog with the async per-frame callbacks. Unlike
        /// ExecutePlotTask, a failed file generation leaves succeeded false and no plotted count is
        /// returned.
        /// </summary>
        public override async Task ExecutePlotTaskAsyncWithDefaultProgress(List<PlotFrameInfo> frames, object document, string progressTitle)
        {
            Document doc = document as Document;


            Database docDb;
            docDb = doc.Database;

            Enum_Type_PdfOutputMode outputMode = Singleton<Config>.Instance.PdfOutputMode;

            string outputFolder = Singleton<Config>.Instance.DefaultPdfOutputPath;

            int filesCount = frames.Count;



            if (outputMode == Enum_Type_PdfOutputMode.PagePerPdfFile && filesCount > 1)
            {
                foreach (PlotFrameInfo frameInfo in frames)
                {
                    string fileNameOriginal = Path.GetFileName(frameInfo.FileSavePath);
                    frameInfo.FileSavePath = Path.Combine(outputFolder, fileNameOriginal);
                }
            }

            using (doc.LockDocument())
            {
                using (Transaction acTrans = docDb.TransactionManager.StartTransaction())
                {
                    #region["写数据"]

                    //UI传入了字符串要素模块


                    PlotProgressDialog plotProgressDialog = (PlotProgressDialog)this.plotStrategy.PlotProgressDialogStrategy.GetPlotProgressDialog(progressTitle, frames.Count);


                    // Fresh engine for this run, shared with the progress dialog passed to
                    // BeginPlot below.
                    PublishEngine = PlotFactory.CreatePublishEngine();

                    // Reset so the progress percentage starts from zero on each run.
                    plotCounter = 0;

                    // 遍历每一行数据
                    for (int i = 0; i < frames.Count; i++)
                    {
                        PlotFrameInfo frameInfo = frames[i];

                        #region[检查任务是否已被手动终止]

                        // Cancelling in the dialog sets the global shut flag, which ends the loop
                        // and skips the merge.
                        if (plotProgressDialog.IsPlotCancelled || plotProgressDialog.IsSheetCancelled)
                        {
                            Singleton<ExportTaskShut>.Instance.TaskShut = true;
                        }

                        if (Singleton<ExportTaskShut>.Instance.TaskShut == true)
                        {
                            break;
                        }



                        #endregion

                        // UI-thread work as in ExecutePlotTaskAsync; without the action, lo and
                        // the window stay unset.
                        if (AbstractPlotter.InvokeUiThreadAction != null)
                        {
                            AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() => LookAt(frameInfo.PlotFrame));
                        }

                        Layout lo = null;

                        if (AbstractPlotter.InvokeUiThreadAction != null)
                        {
                            AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() => lo = this.plotStrategy.LayoutStrategy.GetLayout(acTrans) as Layout);
                        }

                        PlotInfo pi = this.plotStrategy.PlotInfoStragtegy.GetPlotInfo(lo) as PlotInfo;


                        PlotSettings ps = this.plotStrategy.PlotSettingStragtegy.GetPlotSetting(lo) as PlotSettings;


                        Extents2d winRange = new Extents2d();

                        if (AbstractPlotter.InvokeUiThreadAction != null)
                        {
                            AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() => winRange = (Extents2d)LocalPointToWorldPoint(frameInfo.PlotFrame));
                        }


                        PlotSettingsValidator psv = this.plotStrategy.PlotSettingValidatorStragtegy.GetPlotSettingValidator(ps, winRange, frameInfo) as PlotSettingsValidator;

                        Stopwatch stopwatch = Stopwatch.StartNew();
                        bool succeeded = false;

                        #region["生成PDF逻辑"]
                        try
                        {
                            psv.SetPlotConfigurationName(ps, (GetDeviceName() + ".pc5"), frameInfo.Plotsize);
                            psv.SetPlotPaperUnits(ps, PlotPaperUnit.Millimeters);



                            pi.OverrideSettings = ps;
                            this.plotStrategy.PlotInfoValidatorStragtgy.GetPlotInfoValidator(pi);
                            string documentName = doc.Name;

                            if (this.OnExecuteTaskPreUpdateAsync != null)
                            {
                                await OnExecuteTaskPreUpdateAsync(frameInfo.Index);
                            }

                            // The dialog goes to BeginPlot so the engine can report into it.
                            PublishEngine.BeginPlot(plotProgressDialog, null);

                            try
                            {
                                using (PlotPageInfo ppi = new PlotPageInfo())
                                {
                                    this.plotStrategy.UpdatePlotProgressStrategy.UpdatePlotProgress(plotProgressDialog, frames.Count, i);

                                    this.plotStrategy.PdfGenerationStrategy.FileGeneration(PublishEngine, pi, ppi, documentName, frameInfo.FileSavePath);

                                    // Sheet progress in percent. For example, i = 2 of 5 frames
                                    // gives 60.
                                    plotProgressDialog.SheetProgressPos = (int)(((i + 1) / (double)frames.Count) * 100);

                                }

                                // Reached only if generation did not throw. The empty catch below
                                // swallows a failed generation and leaves succeeded false.
                                succeeded = true;
                            }
                            catch
                            {
                            }

                            // EndPlot runs after both success and a swallowed failure, pairing
                            // with the BeginPlot above.
                            PublishEngine.EndPlot(null);

                        }
                        catch (System.Exception ex)
                        {
                            Singleton<Logger>.Instance.Error(ex.Message);
                            // Only failures before or at BeginPlot, or in EndPlot, reach here;
                            // they skip progress for this frame.
                            continue;
                        }
                        #endregion

                        #region"进度计算和UI显示"

                        //让进度条更新更加自然，从0%加到100%而不是从0跳到100%

                        ++plotCounter;

                        // Unlike completedCount in ExecutePlotTaskAsync, plotCounter also counts
                        // frames whose generation failed. For example, with 4 frames and 1
                        // failure, the last report is still 100.
                        int progress = (int)((plotCounter / (double)frames.Count) * 100);

                        stopwatch.Stop();
                        int elapsedMilliseconds = (int)stopwatch.Elapsed.TotalMilliseconds;

                        #endregion
                        //执行后续任务
                        if (OnExecuteTaskUpdateAsync != null)
                        {
                            // The callback gets succeeded, so listeners can tell a failed frame
                            // from a written one.
                            await OnExecuteTaskUpdateAsync(progress, frameInfo.Index, elapsedMilliseconds, succeeded);
                        }

                    }

                    #region "如果选择了合并为一个PDF文件则开始执行合并逻辑"
                    if (outputMode == Enum_Type_PdfOutputMode.SinglePdfFile)
                    {
                        if (filesCount > 1 && Singleton<ExportTaskShut>.Instance.TaskShut == false)
                        {
                            try
                            {
                                List<string> pageFiles = frames.Select(x => x.FileSavePath).ToList();


                                PdfMerger pdfMerger = new PdfMerger();

                                string dwgName = "";

                                if (AbstractPlotter.InvokeUiThreadAction != null)
                                {
                                    AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() =>
                                    {
                                        dwgName = GetCurrentDocumentName();
                                    });


                                }

                                string mergedPdfPath = Path.Combine(outputFolder, dwgName + "_合并.pdf");
                                await pdfMerger.MergeFilesAsync(pageFiles, mergedPdfPath);

                                //修改要求变为前置文件夹所有PDF都被删除

                                if (frames.Count > 0)
                                {
                                    string firstFileDirStr = Path.GetDirectoryName(frames[0].FileSavePath);
                                    if (!String.IsNullOrEmpty(firstFileDirStr))
                                    {
                                        // 检查是否存在
                                        if (Directory.Exists(firstFileDirStr))
                                        {
                                            if (firstFileDirStr.TrimEnd('\\', '/') != outputFolder.TrimEnd('\\', '/'))
                                            {
                                                Directory.Delete(firstFileDirStr, recursive: true);

                                            }
                                        }
                                    }

                                }

                            }
                            catch (System.Exception ex)
                            {
                                Singleton<Logger>.Instance.Error($"[合并或清理失败]: {ex.Message}");
                            }
                        }
                    }
                    #endregion

                    // The end strategy gets the dialog and engine after the merge, as in
                    // ExecutePlotTask.
                    this.plotStrategy.EndPlotStrategy.EndPlot(plotProgressDialog, PublishEngine, frames.Count);

                    #endregion
                    acTrans.Commit();
                }
            }

        }
        /// <summary>
        /// Plots a single frame with no merge and no cancel check. An exception is logged and
        /// rethrown, so the caller sees the failure.
        /// </summary>
        public override async Task ExecuteSinglePlotTaskAsync(PlotFrameInfo frameInfo, object document)
        {
            Document doc = document as Document;
            Database docDb;
            docDb = doc.Database;

            using (doc.LockDocument())
            {
                using (Transaction acTrans = docDb.TransactionManager.StartTransaction())
                {
                    // A new engine per call. The finally block below disposes it, so the static
                    // field holds a disposed engine afterwards.
                    PublishEngine = PlotFactory.CreatePublishEngine();
                    // 更新当前激活的图纸为用户输入图纸

                    if (AbstractPlotter.InvokeUiThreadAction != null)
                    {
                        // UI-thread steps as in the batch variants; without the action, lo and
                        // winRange stay unset.
                        AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() => LookAt(frameInfo.PlotFrame));
                    }




                    Layout lo = null;//先声明变量Layout lo为null，保证lo的存续

                    if (AbstractPlotter.InvokeUiThreadAction != null)
                    {
                        AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() => lo = this.plotStrategy.LayoutStrategy.GetLayout(acTrans) as Layout);//Zcad中假如传整个printParameters可能运行时LayoutManger发生变化，需要在UI线程执行
                    }



                    PlotInfo pi = this.plotStrategy.PlotInfoStragtegy.GetPlotInfo(lo) as PlotInfo;

                    PlotSettings ps = this.plotStrategy.PlotSettingStragtegy.GetPlotSetting(lo) as PlotSettings;

                    Extents2d winRange = new Extents2d();


                    if (AbstractPlotter.InvokeUiThreadAction != null)
                    {


                        AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() => winRange = (Extents2d)LocalPointToWorldPoint(frameInfo.PlotFrame));
                    }


                    // Same order as the batch loops: validator strategy first, then device, paper
                    // and units.
                    PlotSettingsValidator psv = this.plotStrategy.PlotSettingValidatorStragtegy.GetPlotSettingValidator(ps, winRange, frameInfo) as PlotSettingsValidator;

                    #region["生成PDF逻辑"]
                    try
                    {
                        psv.SetPlotConfigurationName(ps, (GetDeviceName() + ".pc5"), frameInfo.Plotsize);
                        psv.SetPlotPaperUnits(ps, PlotPaperUnit.Millimeters);

                        pi.OverrideSettings = ps;
                        this.plotStrategy.PlotInfoValidatorStragtgy.GetPlotInfoValidator(pi);


                        string documentName = doc.Name;
                        // No progress dialog is used for a single frame.
                        PublishEngine.BeginPlot(null, null);

                        try
                        {
                            using (PlotPageInfo ppi = new PlotPageInfo())
                            {
                                plotStrategy.PdfGenerationStrategy.FileGeneration(PublishEngine, pi, ppi, documentName, frameInfo.FileSavePath);
                            }
                        }
                        catch
                        {
                            PublishEngine.EndPlot(null);
                            throw;
                        }

                        PublishEngine.EndPlot(null);


                    }
                    catch (System.Exception ex)
                    {
                        Singleton<Logger>.Instance.Error(ex.Message);
                        throw;
                    }
                    finally
                    {
                        // Disposed on success and failure alike.
                        PublishEngine.Dispose();
                    }

                    #endregion
                    // This is a short yield before the commit. A failed plot rethrows above and
                    // does not commit.
                    await Task.Delay(10);
                    acTrans.Commit();
                }
            }
        }
        public override PreviewPlotResult ExecutePlotPreviewSync(List<PlotFrameInfo> frames, object document, object previewOptions)
        {
            #region 参数校验

            // srcDoc: 源文档（需提前打开）
            if (document is not Document srcDoc)
                return PreviewPlotResult.Error("预览失败：缺少有效的图纸或图框集合对象。");

            // items: 当前图纸关联的图框列表

            if (frames == null || frames.Count == 0)
                return PreviewPlotResult.Error("预览失败：缺少有效的图纸或图框集合对象。");

            #endregion

            // The checks above return an error result instead of throwing when the document is not
            // a Document or the frame list is null or empty.
            Database db = srcDoc.Database;
            Editor ed = srcDoc.Editor;

            try
            {
                using (srcDoc.LockDocument())
                {
                    using (Transaction transaction = db.TransactionManager.StartTransaction())
                    {
                        int i = 0;
                        bool continueLoop = true;

                        // Shows one frame per pass. The user's choice in the preview window moves
                        // the index forward or back, or ends the loop. The bounds checks stop it
                        // from leaving the list.
                        while (continueLoop && i >= 0 && i < frames.Count)
                        {
                            PlotFrameInfo frameInfo = frames[i];

                            // === 应用视图范围 ===
                            if (AbstractPlotter.InvokeUiThreadAction != null)
                            {
                                // LookAt and a screen update run on the UI thread, so the preview
                                // window range matches the visible frame.
                                AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() =>
                                {
                                    LookAt(frameInfo.PlotFrame);
                                    ed.UpdateScreen();
                                });
                            }

                            Layout? lo = null;
                            if (AbstractPlotter.InvokeUiThreadAction != null)
                            {
                                AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() => lo = this.plotStrategy.LayoutStrategy.GetLayout(transaction) as Layout);
                            }

                            PlotInfo? pi = this.plotStrategy.PlotInfoStragtegy.GetPlotInfo(lo) as PlotInfo;
                            PlotSettings? ps = this.plotStrategy.PlotSettingStragtegy.GetPlotSetting(lo) as PlotSettings;

                            Extents2d win = new Extents2d();
                            if (AbstractPlotter.InvokeUiThreadAction != null)
                            {
                                AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() => win = (Extents2d)LocalPointToWorldPoint(frameInfo.PlotFrame));
                            }

                            PlotSettingsValidator? psv = this.plotStrategy.PlotSettingValidatorStragtegy.GetPlotSettingValidator(ps, win, frameInfo) as PlotSettingsValidator;

                            // The first page offers only Next, the last only Previous, and a
                            // single frame neither. For example, i = 0 of 3 gives Plot |
                            // NextSheet.
                            PreviewEngineFlags flags = PreviewEngineFlags.Plot;
                            if (i > 0) flags |= PreviewEngineFlags.PreviousSheet;
                            if (i < frames.Count - 1) flags |= PreviewEngineFlags.NextSheet;

                            // Starts as Cancel, so a page that does not set a status ends the
                            // loop.
                            PreviewEndPlotStatus userExit = PreviewEndPlotStatus.Cancel;

                            // A separate preview engine for each page, disposed when the page
                            // closes.
                            using (PlotEngine pe = PlotFactory.CreatePreviewEngine((int)flags))
                            {
                                psv.SetPlotConfigurationName(ps, GetDeviceName() + ".pc5", frameInfo.Plotsize);
                                psv.SetPlotPaperUnits(ps, PlotPaperUnit.Millimeters);
                                pi.OverrideSettings = ps;
                                this.plotStrategy.PlotInfoValidatorStragtgy.GetPlotInfoValidator(pi);

                                string documentName = srcDoc.Name;

                                pe.BeginPlot(null, null);

                                // Page count is the total number of frames, so the preview can
                                // show the page position.
                                pe.BeginDocument(pi, documentName, null, frames.Count, false, "");


                                using (PlotPageInfo ppi = new PlotPageInfo())
                                {
                                    // Generation is started and ended straight away; the preview
                                    // engine draws the page from the plot info.
                                    pe.BeginPage(ppi, pi, true, null);
                                    pe.BeginGenerateGraphics(null);
                                    pe.EndGenerateGraphics(null);

                                    PreviewEndPlotInfo endPlotInfo = new PreviewEndPlotInfo();
                                    // EndPage returns when the user leaves the preview window; the
                                    // status records which button closed it.
                                    pe.EndPage(endPlotInfo);

                                    userExit = endPlotInfo.Status;
                                }



                                pe.EndDocument(null);
                                pe.EndPlot(null);
                            }

                            // Plot ends the loop just like Cancel; this method plots nothing
                            // itself and still reports success.
                            switch (userExit)
                            {
                                case PreviewEndPlotStatus.Next:
                                    i += 1;
                                    break;
                                case PreviewEndPlotStatus.Previous:
                                    i -= 1;
                                    break;
                                case PreviewEndPlotStatus.Plot:
                                    continueLoop = false;
                                    break;
                                default:
                                    continueLoop = false;
                                    break;
                            }

                        }

                        // 重置视图
                        if (AbstractPlotter.InvokeUiThreadAction != null)
                        {
                            // After the preview, the view goes back to the first frame whatever
                            // page was last shown.
                            AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() =>
                            {
                                LookAt(frames.First().PlotFrame);
                                ed.UpdateScreen();
                            });
                        }

                        transaction.Commit();
                        // Success is returned whichever way the user left the preview.
                        return PreviewPlotResult.Success();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception is turned into an error result with its message instead of being
                // thrown.
                return PreviewPlotResult.Error("操作失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Converts the frame's corners with the inverse of the current view's eye-to-world matrix
        /// and returns an Extents2d boxed as object. For a plan view with no twist and the target
        /// at the origin, the matrix is the identity and the extents come back unchanged.
        /// </summary>
        public override object LocalPointToWorldPoint(PlotFrame plotFrame)
        {
            Extents3d extents3D = new Extents3d(new Point3d(plotFrame.LeftBottomPoint.X, plotFrame.LeftBottomPoint.Y, 0), new Point3d(plotFrame.RightTopPoint.X, plotFrame.RightTopPoint.Y, 0));

            ViewTableRecord acView = Application.DocumentManager.MdiActiveDocument.Editor.GetCurrentView();
            // Builds the eye-to-world matrix from the view direction, moved to the target and
            // turned by the negative twist; the two lines after this one add those steps in that
            // order.
            Matrix3d matrix = Matrix3d.PlaneToWorld(acView.ViewDirection);

            //平移DCS原点
            matrix = Matrix3d.Displacement(acView.Target - Point3d.Origin) * matrix;
            //设置旋转角
            matrix = Matrix3d.Rotation(-acView.ViewTwist, acView.ViewDirection, acView.Target) * matrix;

            // Inverting flips the direction of the mapping before the corners are transformed.
            matrix = matrix.Inverse();
            extents3D.TransformBy(matrix);

            // Only X and Y are kept from the transformed extents.
            return new Extents2d(extents3D.MinPoint.X, extents3D.MinPoint.Y, extents3D.MaxPoint.X, extents3D.MaxPoint.Y);  // 返回二维长方形区域

        }
        public override nint GetCadMainWindowHandle()
        {
            return Application.MainWindow.Handle;
        }
        public override string GetPlotterMode()
        {
            return "PDF";
        }
        public override SelectObjectIdsData GetSelectObjectIdsFromSelections(object? filter = null, string prompt = "", bool crossing = true)
        {
            Editor acEd = Application.DocumentManager.MdiActiveDocument.Editor;

            List<ObjectId> objectIds = new List<ObjectId>();

            PromptSelectionResult selResult;

            // A filter that is not a TypedValue array is treated as no filter.
            TypedValue[] filterValues = filter as TypedValue[];

            if (filterValues != null)
            {
                selResult = acEd.GetSelection(new SelectionFilter(filterValues));
            }
            else
            {
                selResult = acEd.GetSelection();

            }


            if (selResult.Status == PromptStatus.OK)
            {
                foreach (var item in selResult.Value.GetObjectIds())
                {
                    // Removes duplicate ids while keeping selection order.
                    if (!objectIds.Contains(item))
                    {
                        objectIds.Add(item);
                    }

                }
            }
            else if (selResult.Status == PromptStatus.Cancel)
            {
                // Cancel returns null instead of a data object with IsCancel set. Other statuses,
                // such as an empty selection, return an empty list with IsCancel false.
                return null;
            }



            // The frame is null because the user's selection has no frame.
            return new SelectObjectIdsData(false, objectIds, null);
        }




        public override async Task ExecuteSplitTaskAsync(List<PlotFrameInfo> frames, object document)
        {
            Document doc = document as Document;
            Database sourceDb = doc.Database;


            #region "step1：获取输出的文件路径"

            string outputFolder = Singleton<Config>.Instance.DefaultPdfOutputPath;
            string dwgFilepath = doc.Name;
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(dwgFilepath);
            // Split files go to the output folder, then a folder named after the drawing, then the
            // folder name from SplitedDwgsOutputFolderString.
            string innerGuidOutputPath = Path.Combine(outputFolder, fileNameWithoutExtension, this.SplitedDwgsOutputFolderString());
            // CreateDirectory builds any missing parent folders and does nothing if the folder
            // already exists.
            Directory.CreateDirectory(innerGuidOutputPath);

            #endregion



            // The lock and transaction belong to the document active at the start, even though
            // other documents are activated inside the loop.
            using (doc.LockDocument())
            {
                using (Transaction transaction = sourceDb.TransactionManager.StartTransaction())
                {

                    if (OnExecuteTaskStartAsync != null)
                    {
                        await OnExecuteTaskStartAsync();
                    }


                    # region "step2：将经过筛选的工程元素拆分成碎片化的图纸文件"
                    int completedCount = 0;
                    foreach (PlotFrameInfo frameInfo in frames)
                    {
                        // Each split opens a new drawing and makes it active, so the source
                        // drawing is made active again at the start of every frame.
                        this.OpenDwgFileToMdiActiveDocument(dwgFilepath);
                        doc = Application.DocumentManager.MdiActiveDocument;
                        sourceDb = doc.Database;

                        // Cancellation is checked after the source drawing is active again, so the
                        // user is left on the source.
                        if (Singleton<ExportTaskShut>.Instance.TaskShut == true)
                        {
                            OnExecuteCancel?.Invoke(GetCurrentDocumentFullName());
                            break;
                        }

                        if (AbstractPlotter.InvokeUiThreadAction != null)
                        {
                            // The view moves to the frame because the editor window selection
                            // below only finds what is shown.
                            AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() => this.LookAt(frameInfo.PlotFrame));
                        }

                        Core_Point2d newFrameLeftBottomPoint = frameInfo.PlotFrame.LeftBottomPoint;
                        Core_Point2d newFrameRightTopPoint = frameInfo.PlotFrame.RightTopPoint;

                        Point3d winRangeMin = new Point3d(newFrameLeftBottomPoint.X, newFrameLeftBottomPoint.Y, 0);
                        Point3d winRangeMax = new Point3d(newFrameRightTopPoint.X, newFrameRightTopPoint.Y, 0);

                        // 生成文件名
                        string perFileName = Path.GetFileNameWithoutExtension(frameInfo.FileSavePath);
                        // The split file keeps the frame's planned file name with a ".dwg"
                        // extension, such as "A1.pdf" becoming "A1.dwg".
                        string splitFilePath = Path.Combine(innerGuidOutputPath, perFileName + ".dwg");

                        if (this.OnExecuteTaskPreUpdateAsync != null)
                        {
                            await this.OnExecuteTaskPreUpdateAsync(frameInfo.Index);
                        }

                        bool succeeded = false;

                        Stopwatch stopwatch = Stopwatch.StartNew();

                        // Stays 0 for a failed frame, because it is set only after the split
                        // succeeds.
                        int elapsedMilliseconds = 0;

                        // Holds an exception from outside the inner try, to be rethrown only after
                        // the progress callback has run.
                        object? outerException = null;

                        try
                        {
                            try
                            {
                                //创建新图纸
                                using (Database db = new Database(true, true))
                                {
                                    using (Transaction tr = db.TransactionManager.StartTransaction())
                                    {
                                        // Selection runs on the active source drawing's editor;
                                        // the new database has no editor of its own.
                                        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

                                        // 框选实体
                                        PromptSelectionResult selRes = ed.SelectWindow(winRangeMin, winRangeMax);

                                        // 转换为ObjectIdCollection
                                        ObjectIdCollection objIds = new ObjectIdCollection();

                                        // Only entities fully inside the window are copied;
                                        // entities crossing the frame edge are left out.
                                        if (selRes.Status == PromptStatus.OK)
                                        {
                                            foreach (ObjectId objId in selRes.Value.GetObjectIds())
                                            {
                                                objIds.Add(objId);
                                            }
                                        }

                                        // 将选择集中的实体复制到新数据库
                                        if (objIds.Count > 0 && AbstractPlotter.InvokeUiThreadAction != null)
                                        {
                                            // Cloning runs on the UI thread. Without
                                            // InvokeUiThreadAction, or with no entities found, the
                                            // saved file is empty. DuplicateRecordCloning.Ignore
                                            // keeps records the new database already has.
                                            AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() =>
                                                sourceDb.WblockCloneObjects(objIds, db.CurrentSpaceId, new IdMapping(), DuplicateRecordCloning.Ignore, false));
                                        }

                                        // 提交事务
                                        tr.Commit();
                                    }


                                    // Saved in the AC1024 format before it is opened as a
                                    // document.
                                    db.SaveAs(splitFilePath, DwgVersion.AC1024);

                                    // Opening the split file makes it the active drawing for the
                                    // zoom and save that follow.
                                    this.OpenDwgFileToMdiActiveDocument(splitFilePath);
                                    Document splitDoc = Application.DocumentManager.MdiActiveDocument;
                                    Database splitDb = splitDoc.Database;

                                    //继续在该小图纸的基础上进行任务执行
                                    if (AbstractPlotter.InvokeUiThreadAction != null)
                                    {
                                        AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() =>
                                        {
                                            // Zooming before CloseAndSave stores a view that shows
                                            // the whole split drawing when it is opened later.
                                            this.ZoomAllToViewport();
                                            splitDoc.CloseAndSave(splitFilePath);

                                            splitDb.Dispose();

                                        });
                                    }


                                    // Short pause after the close.
                                    await Task.Delay(50);
                                }

                                // Elapsed time is recorded only for successful splits.
                                stopwatch.Stop();
                                elapsedMilliseconds = (int)stopwatch.Elapsed.TotalMilliseconds;
                                succeeded = true;
                            }
                            catch (System.Exception ex)
                            {
                                // A failed split is logged and reported with succeeded false; the
                                // loop goes on.
                                Singleton<Logger>.Instance.Error($"拆分DWG失败: {ex.Message}");
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // Only exceptions escaping the inner catch itself land here.
                            outerException = ex;
                        }

                        #region"进度计算和UI显示"

                        //让进度条更新更加自然，从0%加到100%而不是从0跳到100%

                        completedCount++;

                        // Counts every frame, successful or not. For example, the second of 4
                        // frames gives 50.
                        int progress = (int)((completedCount / (double)frames.Count) * 100);

                        #endregion
                        //执行后续任务
                        if (this.OnExecuteTaskUpdateAsync != null)
                        {
                            await this.OnExecuteTaskUpdateAsync(progress, frameInfo.Index, elapsedMilliseconds, succeeded);
                        }

                        //输出异常
                        if (outerException != null)
                        {
                            if (outerException is System.Exception exTemp)
                            {
                                // ExceptionDispatchInfo rethrows with the original stack trace,
                                // after the progress callback for this frame has already run.
                                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exTemp).Throw();

                            }
                            else
                            {
                                throw (System.Exception)outerException;
                            }
                        }



                    }
                    #endregion

                    // Runs after the loop on the split folder only, whether the loop finished or
                    // was cancelled.
                    this.DeleteAllBAKFiles(innerGuidOutputPath);

                    #region "step3：完工逻辑"

                    if (this.OnExecuteTaskCompleteAsync != null)
                    {
                        await this.OnExecuteTaskCompleteAsync();
                    }



                    #endregion


                    // Commits the transaction of the document that was active at the start.
                    transaction.Commit();
                }

            }
        }

        /// <summary>
        /// Fits the view to every model space entity with a 5 percent margin while keeping the
        /// view's aspect ratio. Entities whose extents cannot be computed are skipped. An empty
        /// model space only prints a message.
        /// </summary>
        public override void ZoomAllToViewport()
        {
            Document document = Application.DocumentManager.MdiActiveDocument;
            Editor editor = document.Editor;
            Database database = document.Database;

            try
            {
                // Null until the first entity with valid extents, so empty space can be told apart
                // from a box at the origin.
                Extents3d? totalExtents = null;

                using (Transaction tr = database.TransactionManager.StartTransaction())
                {
                    BlockTable blockTable = (BlockTable)tr.GetObject(database.BlockTableId, OpenMode.ForRead);
                    BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);

                    foreach (ObjectId id in modelSpace)
                    {
                        Entity entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                        if (entity == null) continue;

                        // GeometricExtents throws for some entities; the empty catch leaves them
                        // out of the box.
                        try
                        {
                            Extents3d entityExtents = entity.GeometricExtents;
                            if (!totalExtents.HasValue)
                            {
                                totalExtents = entityExtents;
                            }
                            else
                            {
                                Extents3d merged = totalExtents.Value;
                                merged.AddExtents(entityExtents);
                                totalExtents = merged;
                            }
                        }
                        catch
                        {
                        }
                    }

                    tr.Commit();
                }

                // No valid extents were found, so the view is left as it was.
                if (!totalExtents.HasValue)
                {
                    editor.WriteMessage("\n无法计算图形包围盒。");
                    return;
                }

                Extents3d extents = totalExtents.Value;
                ViewTableRecord view = editor.GetCurrentView();

                // Centres the view on the middle of the combined box.
                Point2d center = new Point2d((extents.MinPoint.X + extents.MaxPoint.X) / 2, (extents.MinPoint.Y + extents.MaxPoint.Y) / 2);
                view.CenterPoint = center;

                double width = extents.MaxPoint.X - extents.MinPoint.X;
                double height = extents.MaxPoint.Y - extents.MinPoint.Y;
                // The view's height-to-width ratio is kept so the new view has the same shape.
                double viewRatio = view.Height / view.Width;

                // A drawing taller than the view's shape is fitted by height. For example, a 100 x
                // 100 box with ratio 0.5 gives height 105 and width 210.
                if (height / width > viewRatio)
                {
                    view.Height = height * 1.05;
                    view.Width = view.Height / viewRatio;
                }
                else
                {
                    // Otherwise it fits by width. For example, a 200 x 100 box with ratio 0.5
                    // gives width 210 and height 105.
                    view.Width = width * 1.05;
                    view.Height = view.Width * viewRatio;
                }

                editor.SetCurrentView(view);
                editor.WriteMessage("\n已缩放至所有图形填满视口。");
            }
            catch (System.Exception ex)
            {
                editor.WriteMessage("\n错误: " + ex.Message);
            }
        }

        public override async Task MergeDwgsAsync(List<MergeFile> files, string outputPath)
        {
            // An empty or null list does nothing: no document is created and no callback runs.
            if (files != null && files.Count > 0)
            {
                #region"步骤1：创建新图纸文件并创建块参照"

                // The template path is the LOCALROOTPREFIX system variable followed by
                // "Template\\acad.dwt".
                string templatePath = (Application.GetSystemVariable("LOCALROOTPREFIX") as string) + @"Template\acad.dwt";
                //新建基础文件
                DocumentCollection documentManager = Application.DocumentManager;

                // The merge target is a new document built from that template, left open after
                // saving.
                Document document = documentManager.Add(templatePath);


                Database database = document.Database;

                if (this.OnExecuteTaskStartAsync != null)
                {
                    await OnExecuteTaskStartAsync();
                }

                // Gap in drawing units between grid columns and between grid rows.
                double interval = 1000;

                using (document.LockDocument())
                {
                    using (var transaction = database.TransactionManager.StartTransaction())
                    {

                        // 打开模型空间（获取块表记录）
                        BlockTable blockTable = (BlockTable)transaction.GetObject(database.BlockTableId, OpenMode.ForRead);

                        BlockTableRecord modelSpace = (BlockTableRecord)transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);



                        #region"遍历文件并将每个图纸文件本身当成一个干净的块"

                        // Total used for progress while reading; it is later reduced to the number
                        // of blocks actually inserted.
                        int totalFileCount = files.Count;



                        // 收集每个DWG文件对应的块定义ObjectId以及每个块的边界尺寸
                        List<ObjectId> insertedBlockIds = new List<ObjectId>();
                        List<Extents3d> blockExtentsList = new List<Extents3d>();
                        List<double> perBlockWidth = new List<double>();
                        List<double> perBlockHeight = new List<double>();


                        int curFileIndex = 0;

                        while (curFileIndex < totalFileCount)
                        {
                            // Cancel stops reading more files; the already inserted definitions
                            // are handled by the cancel branch below.
                            if (Singleton<ExportTaskShut>.Instance.TaskShut == true)
                            {
                                break;
                            }


                            //--通知系统开始新的任务--
                            bool succeeded = false;
                            // 记录开始时间
                            var stopwatch = Stopwatch.StartNew();
                            var mergeFile = files[curFileIndex];

                            #region"将单个DWG图纸合并执行NEST操作"

                            try
                            {
                                if (this.OnExecuteTaskPreUpdateAsync != null)
                                {
                                    await this.OnExecuteTaskPreUpdateAsync(mergeFile.Index);
                                }


                                string filePath = mergeFile.FilePath;


                                // A side database with no default objects, used only to read the
                                // file.
                                using (Database innerDatabase = new Database(false, true))
                                {

                                    //--以只读模式读取外部文件--

                                    innerDatabase.ReadDwgFile(filePath, FileShare.ReadWrite, true, "");

                                    // CloseInput(true) reads every object in and releases the file
                                    // before its contents are inserted.
                                    innerDatabase.CloseInput(true);


                                    //--获取外部文件名并插入到模型空间得到ObjectId--


                                    string blockName = "MERGE_" + curFileIndex.ToString() + "_" + DateTime.Now.Ticks.ToString();
                                    // Inserts the whole file as a block definition. The name is
                                    // built from the index and the current tick count, so each
                                    // file in one run gets its own name. The true flag keeps the
                                    // source database unchanged.
                                    ObjectId btrId = database.Insert(blockName, innerDatabase, true);//这一步结束的时候这个DWG文件就已经写入主DWG了


                                    insertedBlockIds.Add(btrId);
                                    // Starts at the origin and is replaced by the first entity's
                                    // extents once one is found.
                                    Extents3d blockExt = new Extents3d(new Point3d(0, 0, 0), new Point3d(0, 0, 0));
                                    //--获取该块的几何范围--

                                    bool extSet = false;
                                    // Extents are measured in the block definition's own
                                    // coordinates, which is what the placement offsets below need.
                                    foreach (ObjectId id in (BlockTableRecord)transaction.GetObject(btrId, OpenMode.ForRead))
                                    {
                                        Entity entity = transaction.GetObject(id, OpenMode.ForRead) as Entity;


                                        if (entity != null)
                                        {
                                            try
                                            {
                                                Extents3d entityExt = entity.GeometricExtents;
                                                if (!extSet)
                                                {
                                                    blockExt = entityExt;
                                                    extSet = true;
                                                }
                                                else
                                                {
                                                    blockExt.AddExtents(entityExt);
                                                }
                                            }
                                            catch { }
                                        }
                                    }

                                    // A block with no measurable entity keeps a zero-size box at
                                    // the origin, so it takes up no grid space beyond the gap.
                                    if (!extSet)
                                    {
                                        blockExt = new Extents3d(new Point3d(0, 0, 0), new Point3d(0, 0, 0));
                                    }

                                    blockExtentsList.Add(blockExt);

                                    //存储该块尺寸

                                    double blockWidth = blockExt.MaxPoint.X - blockExt.MinPoint.X;

                                    // Width and height are stored per block in the same order as
                                    // the block ids, and the grid loops read them by that order.
                                    double blockHeight = blockExt.MaxPoint.Y - blockExt.MinPoint.Y;

                                    perBlockWidth.Add(blockWidth);

                                    perBlockHeight.Add(blockHeight);




                                }

                                // Set only after the block and its sizes were recorded; a failed
                                // read leaves all four lists unchanged.
                                succeeded = true;
                            }
                            catch
                            {



                            }



                            #endregion

                            #region"执行任务后续工作"



                            // 记录结束时间
                            stopwatch.Stop();
                            // Progress counts files attempted. For example, file index 2 of 8
                            // gives 37.
                            int elapsedMilliseconds = (int)stopwatch.Elapsed.TotalMilliseconds;

                            #region"进度计算和UI显示"



                            //让进度条更新更加自然，从0%加到100%而不是从0跳到100%
                            int progress = (int)(((curFileIndex + 1) / (double)totalFileCount) * 100);

                            #endregion
                            //执行后续任务


                            if (this.OnExecuteTaskUpdateAsync != null)
                            {
                                // Each file reports its own Index, the elapsed time and whether it
                                // was read.
                                await OnExecuteTaskUpdateAsync(progress, mergeFile.Index, elapsedMilliseconds, succeeded);
                            }

                            curFileIndex++;



                            #endregion
                        }

                        #region"执行第二步剩余工作"



                        // On cancel, the definitions inserted so far are committed without
                        // references. The completion callback runs and the method returns without
                        // saving the merged file.
                        if (Singleton<ExportTaskShut>.Instance.TaskShut == true)
                        {
                            if (this.OnExecuteTaskCompleteAsync != null)
                            {
                                await this.OnExecuteTaskCompleteAsync();
                            }

                            transaction.Commit();
                            return;
                        }
                        #endregion
                        #endregion


                        #region "第三步确认列数和行数"

                        // A file that could not be read added no block, so only the blocks read
                        // are placed.
                        totalFileCount = insertedBlockIds.Count;

                        //列数--
                        int colCount = (int)Math.Ceiling(Math.Sqrt(totalFileCount));
                        if (colCount < 1) colCount = 1;
                        // Near-square grid: with 5 blocks, columns = ceil(sqrt(5)) = 3 and rows =
                        // (5 + 2) / 3 = 2.
                        int rowCount = (totalFileCount + colCount - 1) / colCount;



                        // 计算每一列的最大宽度和每一行的最大高度（只统计实际存在的块）
                        double[] colWidths = new double[colCount];
                        // Each column takes its widest block and each row its tallest, filling
                        // rows left to right.
                        double[] rowHeights = new double[rowCount];
                        int item = 0;
                        // Blocks fill row 0 first. With 5 blocks in 3 columns, blocks 3 and 4 go
                        // to row 1, columns 0 and 1.
                        for (int r = 0; r < rowCount; r++)
                        {
                            for (int c = 0; c < colCount; c++)
                            {
                                if (item >= totalFileCount)
                                    break;
                                var wd = perBlockWidth[item];
                                var hg = perBlockHeight[item];
                                if (wd > colWidths[c]) colWidths[c] = wd;
                                if (hg > rowHeights[r]) rowHeights[r] = hg;
                                item++;
                            }
                        }
                        #endregion

                        #region"第四步确认所有列的冗余位置"


                        // Column starts add up widths plus the gap. For example, widths 400 and
                        // 300 with gap 1000 give X starts 0 and 1400.
                        double[] xPositions = new double[colCount];
                        double[] yPositions = new double[rowCount];
                        double accX = 0.0;
                        for (int c = 0; c < colCount; c++)
                        {
                            xPositions[c] = accX;
                            accX += colWidths[c] + interval;
                        }
                        double accY = 0.0;
                        // Row starts add up heights plus the gap, so later rows sit higher in Y.
                        for (int r = 0; r < rowCount; r++)
                        {
                            yPositions[r] = accY;
                            accY += rowHeights[r] + interval;
                        }




                        item = 0;

                        for (int r = 0; r < rowCount; ++r)
                        {

                            for (int c = 0; c < colCount; ++c)
                            {
                                if (item >= totalFileCount)
                                    break;
                                var btrId = insertedBlockIds[item];
                                var ext = blockExtentsList[item];
                                double xCoord = xPositions[c];
                                double yCoord = yPositions[r];
                                // 计算偏移：平移 inserted block 的 min corner 到 (xCoord, yCoord)
                                double offsetX = xCoord - ext.MinPoint.X;
                                // Offsets move each block's lower-left extents corner onto its
                                // cell start. For example, a block with lower-left corner (50,20)
                                // placed in cell (1400,0) is inserted at (1350,-20).
                                double offsetY = yCoord - ext.MinPoint.Y;

                                // 在当前模型空间插入块参照

                                BlockReference br = new BlockReference(new Point3d(offsetX, offsetY, 0), btrId);
                                // A reference is appended to model space and registered with the
                                // transaction before the commit.
                                modelSpace.AppendEntity(br);
                                transaction.AddNewlyCreatedDBObject(br, true);
                                item++;
                            }

                        }



                        // Commits before SaveAs, so the saved file has every placed reference.
                        transaction.Commit();


                        //输出合并文件到指定路径
                        database.SaveAs(outputPath, DwgVersion.AC1024);
                        #endregion
                        #endregion

                    }

                }

                #region"打开合并后的图纸并缩放视图"
                try
                {
                    // Opens the saved file and zooms it. Errors here are swallowed, so a failed
                    // reopen still reaches the completion callback.
                    this.OpenDwgFileToMdiActiveDocument(outputPath);
                    if (Application.DocumentManager.MdiActiveDocument != null)
                    {
                        this.ZoomAllToViewport();
                    }
                }
                catch
                {
                }
                #endregion

                #region"执行结束后可选执行后续任务"

                if (this.OnExecuteTaskCompleteAsync != null)
                {
                    await this.OnExecuteTaskCompleteAsync();
                }


                #endregion
            }
        }
        public override async Task<List<PlotFrame>> GetPlotFrameFormDwgAsync(object document)
        {
            ViewportFrameExtractor frameExtractor = new ViewportFrameExtractor();

            if (OnGetPlotFrameStartAsync != null)
                frameExtractor.BeforeExtractionAsync = OnGetPlotFrameStartAsync;

            if (OnGetPlotFrameEndAsync != null)
                frameExtractor.AfterClusteringAsync = OnGetPlotFrameEndAsync;

            if (OnGetPlotFrameUpdateAsync != null)
                frameExtractor.ProgressReportedAsync = OnGetPlotFrameUpdateAsync;


            var result = await frameExtractor.ExtractPlotFramesAsync(null);

            CleanUpAnalyse();
            return result.Distinct().ToList();
        }

        public override void ClearPrivewDebugLayer()
        {
            // Does nothing when no drawing is open.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            using (doc.LockDocument())
            {
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);

                    // 如果图层不存在，直接返回
                    if (!lt.Has(PreviewDebugLayerName))
                        return;

                    // Id of the preview layer, erased at the end of this method.
                    ObjectId layerId = lt[PreviewDebugLayerName];

                    // 如果当前图层就是要删除的图层，切换到"0"
                    if (db.Clayer == layerId)
                    {
                        // The current layer cannot be erased, so layer "0" is made current first.
                        db.Clayer = lt["0"];
                    }

                    //假如该图层存在，则彻底删除该图层及该图层上的实体

                    // 创建选择过滤器: 位于调试图层上的实体
                    SelectionFilter filter = new SelectionFilter(new TypedValue[]
                    {
                        new TypedValue((int)DxfCode.LayerName, PreviewDebugLayerName),
                    });

                    // Finds every entity on the preview layer through the editor's select-all with
                    // a layer filter.
                    PromptSelectionResult psr = ed.SelectAll(filter);

                    if (psr.Status == PromptStatus.OK)
                    {
                        // 删除图纸中的数据
                        foreach (ObjectId id in psr.Value.GetObjectIds())
                        {
                            // Entities are erased before the layer, because a layer still in use
                            // cannot be erased.
                            Entity e = (Entity)tr.GetObject(id, OpenMode.ForWrite);
                            e.Erase(true);
                        }
                    }

                    // 以写模式打开图层表记录并删除图层
                    LayerTableRecord ltr = (LayerTableRecord)tr.GetObject(layerId, OpenMode.ForWrite);
                    // A layer erase that fails is only reported. The entity erasures above are
                    // still committed.
                    try
                    {
                        ltr.Erase(true); // 擦写
                    }
                    catch (System.Exception ex)
                    {
                        ed.WriteMessage("\n无法删除图层 EplotPreviewDebugLayer: " + ex.Message);
                    }

                    // The early return when the layer is missing leaves the transaction
                    // uncommitted, which is fine because nothing was changed on that path.
                    tr.Commit();
                }
            }
        }


        public override void DrawNumberPlotFramesOnLayer(PlotFrame plotFrame, string layerNumberStr)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;

            Database db = doc.Database;
            using (doc.LockDocument())
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // 确保图层存在（若无则创建，颜色1=红）
                LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);


                // A missing layer is created in red and set not to plot, so preview numbers never
                // reach a PDF.
                if (!lt.Has(PreviewDebugLayerName))
                {
                    lt.UpgradeOpen();
                    LayerTableRecord ltr = new LayerTableRecord();
                    ltr.Name = PreviewDebugLayerName;
                    ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, PreviewDebugLayerColorIndex); // 1=红
                    // Keeps the labels out of plots while they stay visible on screen.
                    ltr.IsPlottable = false;
                    lt.Add(ltr);
                    tr.AddNewlyCreatedDBObject(ltr, true);
                }
                else
                {
                    // 确保现有图层不被打印
                    ObjectId tempLayerId = lt[PreviewDebugLayerName];
                    // An existing layer is opened for write only when it is plottable, and then
                    // forced to not plot.
                    LayerTableRecord? tempLayerRecord = (LayerTableRecord)tr.GetObject(tempLayerId, OpenMode.ForRead);
                    if (tempLayerRecord.IsPlottable == true)
                    {
                        tempLayerRecord.UpgradeOpen();
                        tempLayerRecord.IsPlottable = false;// ← ZwCAD中“隐藏图层”对应的属性实际上是“是否输出图层”
                    }
                }

                // 尺寸与位置
                double h = plotFrame.ShortSide * NumberTextHeightRatio; // 字高 = 短边 * 比例
                // The label is centred on the frame. For example, a frame from (0,0) to (420,297)
                // puts it at (210,148.5) with height 178.2.
                Point3d pos = new Point3d(plotFrame.CenterX, plotFrame.CenterY, 0);

                // 获取或创建黑体文字样式
                string tsName = "EplotPreview_SimHei";
                ObjectId tsId = ObjectId.Null;
                TextStyleTable tst = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                // The text style is created once per drawing and reused by later labels.
                if (tst.Has(tsName))
                {
                    tsId = tst[tsName];
                }
                else
                {
                    tst.UpgradeOpen();
                    TextStyleTableRecord style = new TextStyleTableRecord();
                    style.Name = tsName;
                    // Sets the SimHei font for the style, with bold and italic off.
                    style.Font = new FontDescriptor("SimHei", false, false, 134, 0); // 黑体
                    tsId = tst.Add(style);
                    tr.AddNewlyCreatedDBObject(style, true);
                }

                // 创建居中的多行文本实体
                using (MText txt = new MText())
                {
                    // The number text is passed as MText contents, so MText formatting codes in it
                    // would take effect.
                    txt.Contents = layerNumberStr;
                    txt.TextStyleId = tsId;
                    txt.TextHeight = h;
                    // Middle-centre attachment puts the middle of the text block on the frame
                    // centre.
                    txt.Attachment = AttachmentPoint.MiddleCenter;
                    txt.Location = pos; // 图框中心
                    txt.Layer = PreviewDebugLayerName;
                    txt.ColorIndex = 1; // 红色

                    // Appended to the current space, so labels land in whichever space is active.
                    BlockTableRecord ms = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                    ms.AppendEntity(txt);
                    tr.AddNewlyCreatedDBObject(txt, true);
                }

                tr.Commit();
            }
        }


        public override void RefreshCadView(bool isRegen = false)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;

            try
            {
                // isRegen true runs a full regeneration; false only redraws the screen.
                if (isRegen)
                {
                    // 强制重生成（所有视口）
                    doc.Editor.Regen();
                }
                else
                {
                    // 快速刷新（当前视口）
                    doc.Editor.UpdateScreen();
                }
            }
            catch (System.Exception ex)
            {
                doc.Editor.WriteMessage("\n刷新视图失败: " + ex.Message);
            }
        }

        public override List<ShadePlotBusinessModel> GetShadePlotList()
        {
            List<ShadePlotBusinessModel> shadePlots = new List<ShadePlotBusinessModel>();

            // Reads from the working database, not from the active document.
            Database db = HostApplicationServices.WorkingDatabase;




            // Three fixed modes come first, then one entry per visual style, then Rendered last.
            shadePlots.Add(new ShadePlotBusinessModel() { DisplayName = "按显示", Type = Enum_Type_ShadePlotType.AsDisplayed });
            shadePlots.Add(new ShadePlotBusinessModel() { DisplayName = "传统线框", Type = Enum_Type_ShadePlotType.WireFrame });
            shadePlots.Add(new ShadePlotBusinessModel() { DisplayName = "传统隐藏", Type = Enum_Type_ShadePlotType.Hide });



            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Each visual style key becomes both the display name and the VisualStyleKey, in
                // dictionary order.
                var visualStyleDict = (DBDictionary)tr.GetObject(db.VisualStyleDictionaryId, OpenMode.ForRead);

                foreach (DBDictionaryEntry entry in visualStyleDict)
                {
                    shadePlots.Add(new ShadePlotBusinessModel() { DisplayName = entry.Key, Type = Enum_Type_ShadePlotType.Parametric, VisualStyleKey = entry.Key });
                }

                tr.Commit();
            }

            // Rendered is added after the visual styles, so it is always the last entry.
            shadePlots.Add(new ShadePlotBusinessModel() { DisplayName = "渲染", Type = Enum_Type_ShadePlotType.Rendered });


            return shadePlots;
        }


        #endregion
    }
}
