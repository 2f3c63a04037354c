/*
 * Stores directory templates as one JSON file per name in Config.DirectoryTemplatesPath, and
 * flattens RowPlotData rows into string dictionaries keyed by property name. Pick fills a template
 * or column field from an interactive pick in the drawing. It chooses the pick kind from the field
 * name's suffix and writes the value by reflection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Interface;
using EplotPlugin_Cad_Core.Utils;
using Newtonsoft.Json;

namespace EplotPlugin_Cad_Core.Common
{
    public static class DirectoryTemplateStore
    {
        public static List<string> Names()
        {
            // Creating the folder first means a missing folder gives an empty list rather than an
            // exception.
            Directory.CreateDirectory(Config.DirectoryTemplatesPath);
            return Directory.GetFiles(Config.DirectoryTemplatesPath, "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToList();
        }

        public static TemplateDefinition Load(string name)
        {
            return JsonConvert.DeserializeObject<TemplateDefinition>(File.ReadAllText(PathOf(name)));
        }

        public static void Save(string name, TemplateDefinition template)
        {
            JsonFileHelper.Write(PathOf(name), template);
        }

        public static void Delete(string name)
        {
            File.Delete(PathOf(name));
        }

        public static List<string> ColumnKeys()
        {
            return ValueProperties().Select(p => p.Name).ToList();
        }

        public static List<Dictionary<string, string>> BuildRows(IEnumerable<RowPlotData> rows)
        {
            List<PropertyInfo> properties = ValueProperties();
            // Rows are ordered by Index. Each value is the property's ToString, or null when the
            // property is null; keys match ColumnKeys because both come from ValueProperties.
            return rows.OrderBy(r => r.Index).Select(r => properties.ToDictionary(p => p.Name, p => p.GetValue(r)?.ToString())).ToList();
        }

        // The fields EPDIRTPL's pick buttons fill from the drawing; an X/Y pair is named without its X/Y.
        public static readonly string[] TemplatePickFields = { "CellHeight", "HeaderHeight", "PageNumberFontStyle", "Offset", "PageNumberPos", "TotalPagesPos" };
        /// <summary>
        /// Every entry here ends in a suffix that Pick handles directly, so none reaches the
        /// point-pair branch, which Offset, PageNumberPos and TotalPagesPos above do.
        /// </summary>
        public static readonly string[] ColumnPickFields = { "Width", "HeaderTextHeight", "CellTextHeight", "HeaderTextColor", "CellTextColor", "HeaderStyle", "CellStyle", "HeaderWidthRatio", "CellWidthRatio" };

        // Fills a template's or column's field by a pick in the drawing; a cancelled pick leaves it as it was.
        public static bool Pick(object target, string field)
        {
            IEntityPropertyPick pick = CoreServiceLocator.EntityPropertyPick;
            string prompt = "\n拾取 " + field + ": ";
            object value;
            // The TextHeight test comes first because those fields also end in Height:
            // CellTextHeight picks a text height, while CellHeight picks a distance.
            // PageNumberFontStyle ends in Style and so picks a text style.
            if (field.EndsWith("TextHeight"))
                value = pick.PickTextHeight(prompt);
            else if (field.EndsWith("Height") || field == "Width")
                value = pick.PickDistance(prompt);
            else if (field.EndsWith("Color"))
                value = pick.PickRGBColor(prompt);
            else if (field.EndsWith("Style"))
                value = pick.PickTextStyle(prompt);
            else if (field.EndsWith("Ratio"))
                value = pick.PickTextScaleFactor(prompt);
            else
            {
                // Point fields are written as a pair, so Offset sets OffsetX and OffsetY; a pick
                // of exactly (0, 0) is read as a cancel.
                Core_Point2d offset = pick.PickOffsetPoint(prompt);
                if (offset.X == 0 && offset.Y == 0)
                    return false;
                Set(target, field + "X", offset.X);
                Set(target, field + "Y", offset.Y);
                return true;
            }
            // A cancel answers null, 0, or 1 for a width factor.
            if (value == null || value is float number && (number == 0 || number == 1 && field.EndsWith("Ratio")))
                return false;
            // Floats pass through decimal, which keeps about seven significant digits, so 0.1f is
            // stored as 0.1 rather than 0.100000001490116; other values are set as returned.
            Set(target, field, value is float single ? (double)(decimal)single : value);
            return true;
        }

        private static void Set(object target, string field, object value)
        {
            target.GetType().GetProperty(field).SetValue(target, value);
        }

        private static List<PropertyInfo> ValueProperties()
        {
            // Only string and primitive properties count, so object-valued ones such as PlotFrame
            // and PaperFrame are left out.
            return typeof(RowPlotData).GetProperties().Where(p => p.PropertyType == typeof(string) || p.PropertyType.IsPrimitive).ToList();
        }

        private static string PathOf(string name)
        {
            return Path.Combine(Config.DirectoryTemplatesPath, name + ".json");
        }
    }
}
