using System.IO;
using Newtonsoft.Json;

namespace EplotPlugin_Cad_Core.Utils
{
    public static class JsonFileHelper
    {
        public static void Write(string path, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }
}
