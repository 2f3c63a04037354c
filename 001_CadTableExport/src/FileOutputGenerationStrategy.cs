using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Interface.PlotStrategy.SubStrategy;
using System.IO;
using System.Threading.Tasks;
using ZwSoft.ZwCAD.PlottingServices;

namespace CadTableExport
{
    /// <summary>
    /// 文件生成策略（1.第一种方式，可以等待任务完成 2.使用task asnyc await，引擎调用留在调用线程）
    /// </summary>
    public class FileOutputGenerationStrategy : IFileGenerationStrategy
    {
        /// <summary>
        /// Plots one page to a file and blocks until the engine calls finish; errors are logged
        /// and rethrown.
        /// </summary>
        public void FileGeneration(object plotEngine, object plotInfo, object plotPageInfo, string deviceName, string filePath)
        {
            // 获取 PlotEngine 和 PlotInfo 对象
            PlotEngine plotEngineInv = (PlotEngine)plotEngine;
            PlotInfo plotInfoInv = (PlotInfo)plotInfo;
            PlotPageInfo plotPageInfoInv = (PlotPageInfo)plotPageInfo;
            // The target folder is created first so the plot to file does not fail on a missing
            // directory.
            string directoryPath = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            try
            {
                // 开始执行打印
                plotEngineInv.BeginDocument(plotInfoInv, deviceName, null, 1, true, filePath);
                plotEngineInv.BeginPage(plotPageInfoInv, plotInfoInv, true, null);
                plotEngineInv.BeginGenerateGraphics(null);
                plotEngineInv.EndGenerateGraphics(null);
                // 完成打印
                plotEngineInv.EndPage(null);
                plotEngineInv.EndDocument(null);
            }
            catch (System.Exception ex)
            {
                // The message is logged and the error rethrown, so the caller knows the file was
                // not written.
                Singleton<Logger>.Instance.Error(ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Same sequence on the calling thread, since the CAD plot engine is main-thread only;
        /// exceptions are logged and rethrown.
        /// </summary>
        public async Task FileGenerationAsync(object plotEngine, object plotInfo, object plotPageInfo, string deviceName, string filePath)
        {
            PlotEngine plotEngineInv = (PlotEngine)plotEngine;
            PlotInfo plotInfoInv = (PlotInfo)plotInfo;
            PlotPageInfo plotPageInfoInv = (PlotPageInfo)plotPageInfo;
            string directoryPath = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            try
            {
                {
                    plotEngineInv.BeginDocument(plotInfoInv, deviceName, null, 1, true, filePath);
                    plotEngineInv.BeginPage(plotPageInfoInv, plotInfoInv, true, null);
                    plotEngineInv.BeginGenerateGraphics(null);
                    plotEngineInv.EndGenerateGraphics(null);
                    // 完成打印
                    plotEngineInv.EndPage(null);
                    plotEngineInv.EndDocument(null);
                }
            }
            catch (System.Exception ex)
            {
                Singleton<Logger>.Instance.Error(ex.Message);
                throw;
            }
        }
    }
}
