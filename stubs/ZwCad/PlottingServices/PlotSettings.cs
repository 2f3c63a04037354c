// Stand-in of the CAD host's API (plot settings in ZwSoft.ZwCAD.DatabaseServices), written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public enum PlotType
    {
        Display,
        Extents,
        Limits,
        View,
        Window,
        Layout
    }

    public enum StdScaleType
    {
        ScaleToFit
    }

    public enum PlotRotation
    {
        Degrees000,
        Degrees090
    }

    public enum PlotPaperUnit
    {
        Inches,
        Millimeters
    }

    public enum PlotSettingsShadePlotType
    {
        AsDisplayed,
        Wireframe,
        Hidden,
        Rendered,
        VisualStyle
    }

    public enum ShadePlotResLevel
    {
        Draft,
        Preview,
        Normal,
        Presentation,
        Maximum,
        Custom
    }

    public struct CustomScale
    {
        public CustomScale(double numerator, double denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        public double Numerator { get; set; }

        public double Denominator { get; set; }
    }

    public class PlotSettings : DBObject
    {
        public PlotSettings()
        {
        }

        public PlotSettings(bool modelType)
        {
            ModelType = modelType;
        }

        public bool ModelType { get; set; }

        public string PlotSettingsName { get; set; }

        public string PlotConfigurationName { get; set; } = "None";

        public string CanonicalMediaName { get; set; }

        public string CurrentStyleSheet { get; set; }

        public PlotType PlotType { get; set; }

        public Extents2d PlotWindowArea { get; set; }

        public StdScaleType StdScaleType { get; set; }

        public bool UseStandardScale { get; set; } = true;

        public CustomScale CustomPrintScale { get; set; } = new CustomScale(1, 1);

        public bool PlotCentered { get; set; }

        public Point2d PlotOrigin { get; set; }

        public PlotRotation PlotRotation { get; set; }

        public PlotPaperUnit PlotPaperUnits { get; set; } = PlotPaperUnit.Millimeters;

        public PlotSettingsShadePlotType ShadePlot { get; set; }

        public ObjectId ShadePlotId { get; set; }

        public ShadePlotResLevel ShadePlotResLevel { get; set; } = ShadePlotResLevel.Normal;

        public short ShadePlotCustomDpi { get; set; } = 300;

        public void SetShadePlot(PlotSettingsShadePlotType type, ObjectId visualStyleId)
        {
            ShadePlot = type;
            ShadePlotId = visualStyleId;
        }

        // Copies every plot setting (not the model flag) when the source holds plot settings.
        public void CopyFrom(DBObject source)
        {
            if (source is PlotSettings settings)
            {
                foreach (var property in typeof(PlotSettings).GetProperties())
                {
                    if (property.DeclaringType == typeof(PlotSettings) && property.CanWrite && property.Name != nameof(ModelType))
                    {
                        property.SetValue(this, property.GetValue(settings));
                    }
                }
            }
        }

        public void AddToPlotSettingsDictionary(Database database)
        {
            var dictionary = (DBDictionary)database.PlotSettingsDictionaryId.GetObject(OpenMode.ForWrite);
            dictionary.SetAt(PlotSettingsName, this);
        }
    }

    // Devices are the *.pc3/*.pc5 files of the plotter folder; each non-empty line of a device file
    // is one medium, "canonical name|local name" (a line without "|" is both).
    public class PlotSettingsValidator
    {
        private Dictionary<string, List<string[]>> devices;

        public static PlotSettingsValidator Current { get; } = new PlotSettingsValidator();

        private Dictionary<string, List<string[]>> Devices => devices ?? (devices = Load());

        private static Dictionary<string, List<string[]>> Load()
        {
            var result = new Dictionary<string, List<string[]>>(StringComparer.OrdinalIgnoreCase);
            string folder = Application.Local(Application.PlottersFolder);
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                string extension = Path.GetExtension(file).ToLowerInvariant();
                if (extension == ".pc3" || extension == ".pc5")
                {
                    result[Path.GetFileName(file)] = File.ReadAllLines(file).Where(l => l.Trim().Length > 0)
                        .Select(l => l.Split(new[] { '|' }, 2).Select(s => s.Trim()).ToArray())
                        .Select(p => new[] { p[0], p[p.Length - 1] }).ToList();
                }
            }
            return result;
        }

        private static StringCollection Collection(IEnumerable<string> items)
        {
            var collection = new StringCollection();
            collection.AddRange(items.ToArray());
            return collection;
        }

        private List<string[]> Media(PlotSettings settings)
        {
            return Devices.TryGetValue(settings.PlotConfigurationName ?? "", out List<string[]> media) ? media : new List<string[]>();
        }

        internal string LocalMediaName(PlotSettings settings)
        {
            return Media(settings).FirstOrDefault(m => m[0] == settings.CanonicalMediaName)?[1] ?? settings.CanonicalMediaName;
        }

        /// <summary>
        /// The settings argument is ignored, unlike in the host, which refreshes the lists for the
        /// given settings. Clearing the cache makes the next device or medium lookup read the
        /// plotter folder again, and that folder is read on first use even without this call.
        /// </summary>
        public void RefreshLists(PlotSettings settings)
        {
            devices = null;
        }

        public StringCollection GetPlotDeviceList()
        {
            return Collection(new[] { "None" }.Concat(Devices.Keys));
        }

        public StringCollection GetCanonicalMediaNameList(PlotSettings settings)
        {
            return Collection(Media(settings).Select(m => m[0]));
        }

        public string GetLocaleMediaName(PlotSettings settings, string canonicalName)
        {
            string[] medium = Media(settings).FirstOrDefault(m => m[0] == canonicalName);
            if (medium == null)
            {
                throw new ArgumentException("eInvalidInput: unknown medium " + canonicalName);
            }
            return medium[1];
        }

        public StringCollection GetPlotStyleSheetList()
        {
            string folder = Application.Local(Application.PlotStylesFolder);
            Directory.CreateDirectory(folder);
            return Collection(Directory.GetFiles(folder).Select(Path.GetFileName)
                .Where(f => f.EndsWith(".ctb", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".stb", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase));
        }

        public void SetPlotConfigurationName(PlotSettings settings, string plotDeviceName, string mediaName)
        {
            if (!plotDeviceName.Equals("None", StringComparison.OrdinalIgnoreCase) && !Devices.ContainsKey(plotDeviceName))
            {
                throw new ArgumentException("eInvalidInput: unknown plot device " + plotDeviceName);
            }
            settings.PlotConfigurationName = plotDeviceName;
            List<string[]> media = Media(settings);
            if (mediaName != null && !media.Exists(m => m[0] == mediaName))
            {
                throw new ArgumentException("eInvalidInput: unknown medium " + mediaName);
            }
            settings.CanonicalMediaName = mediaName ?? (media.Exists(m => m[0] == settings.CanonicalMediaName) ? settings.CanonicalMediaName : media.FirstOrDefault()?[0]);
        }

        public void SetCurrentStyleSheet(PlotSettings settings, string styleSheetName)
        {
            if (!string.IsNullOrEmpty(styleSheetName) && !GetPlotStyleSheetList().Cast<string>().Contains(styleSheetName, StringComparer.OrdinalIgnoreCase))
            {
                throw new ArgumentException("eInvalidInput: unknown plot style sheet " + styleSheetName);
            }
            settings.CurrentStyleSheet = styleSheetName;
        }

        public void SetPlotWindowArea(PlotSettings settings, Extents2d window)
        {
            settings.PlotWindowArea = window;
        }

        public void SetPlotType(PlotSettings settings, PlotType plotType)
        {
            settings.PlotType = plotType;
        }

        public void SetStdScaleType(PlotSettings settings, StdScaleType scaleType)
        {
            settings.StdScaleType = scaleType;
            settings.UseStandardScale = true;
        }

        public void SetUseStandardScale(PlotSettings settings, bool useStandard)
        {
            settings.UseStandardScale = useStandard;
        }

        public void SetCustomPrintScale(PlotSettings settings, CustomScale scale)
        {
            settings.CustomPrintScale = scale;
            settings.UseStandardScale = false;
        }

        public void SetPlotCentered(PlotSettings settings, bool isCentered)
        {
            settings.PlotCentered = isCentered;
        }

        public void SetPlotOrigin(PlotSettings settings, Point2d origin)
        {
            settings.PlotOrigin = origin;
        }

        public void SetPlotRotation(PlotSettings settings, PlotRotation rotation)
        {
            settings.PlotRotation = rotation;
        }

        public void SetPlotPaperUnits(PlotSettings settings, PlotPaperUnit units)
        {
            settings.PlotPaperUnits = units;
        }
    }
}
