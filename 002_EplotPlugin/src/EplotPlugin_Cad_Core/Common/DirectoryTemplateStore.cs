using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Utils;
using Newtonsoft.Json;

namespace EplotPlugin_Cad_Core.Common
{
    public static class DirectoryTemplateStore
    {
        public static List<string> Names()
        {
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
            return rows.OrderBy(r => r.Index).Select(r => properties.ToDictionary(p => p.Name, p => p.GetValue(r)?.ToString())).ToList();
        }

        private static List<PropertyInfo> ValueProperties()
        {
            return typeof(RowPlotData).GetProperties().Where(p => p.PropertyType == typeof(string) || p.PropertyType.IsPrimitive).ToList();
        }

        private static string PathOf(string name)
        {
            return Path.Combine(Config.DirectoryTemplatesPath, name + ".json");
        }
    }
}
