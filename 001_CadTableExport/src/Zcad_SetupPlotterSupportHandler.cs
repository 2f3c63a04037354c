/*
 * Installs the plugin's bundled plotter configuration files into the folders named in Config. For
 * one package name it copies the matching .pc3/.pc5 files and .pmp files, each from its pack
 * folder to its target folder. It skips any target whose bytes already match the source and
 * reports whether anything was copied.
 */
using System.IO;
using System.Linq;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.Design;

namespace CadTableExport
{
    /// <summary>
    /// 把插件自带的打印机包（pc3/pc5 与 pmp 文件）安装到 CAD 的打印机目录
    /// </summary>
    public class Zcad_SetupPlotterSupportHandler
    {
        /// <summary>
        /// 文件缺失或内容不同时复制，返回是否复制过文件
        /// </summary>
        public bool SetUpPlotterSupport(string packageName)
        {
            Config config = Singleton<Config>.Instance;
            bool copied = Copy(config.Pc3PackPath, packageName, new[] { ".pc3", ".pc5" }, config.Pc3TargetPath);
            // The pmp copy is called before the || so it always runs, even when the first copy
            // already returned true.
            return Copy(config.PmpPackPath, packageName, new[] { ".pmp" }, config.PmpTargetPath) || copied;
        }

        private static bool Copy(string packPath, string packageName, string[] extensions, string targetPath)
        {
            // When no target folder is configured, or the pack folder is not on disk, there is
            // nothing to copy.
            if (string.IsNullOrEmpty(targetPath) || !Directory.Exists(packPath))
            {
                return false;
            }
            bool copied = false;
            // Takes files named packageName.<anything> whose extension, compared in lower case, is
            // in the list; A3.PC3 matches .pc3.
            foreach (string source in Directory.GetFiles(packPath, packageName + ".*")
                         .Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant())))
            {
                string target = Path.Combine(targetPath, Path.GetFileName(source));
                if (File.Exists(target) && File.ReadAllBytes(target).SequenceEqual(File.ReadAllBytes(source)))
                {
                    continue;
                }
                Directory.CreateDirectory(targetPath);
                File.Copy(source, target, true);
                copied = true;
            }
            return copied;
        }
    }
}
