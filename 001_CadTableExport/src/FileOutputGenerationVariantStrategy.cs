using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Interface.PlotStrategy.SubStrategy;
using System.IO;
using System.Threading.Tasks;
using ZwSoft.ZwCAD.PlottingServices;

namespace CadTableExport
{
    /// <summary>
    /// 调用策略 FileOutputGenerationVariantStrategy 异步方法出图，出到 文件
    /// </summary>
    public class FileOutputGenerationVariantStrategy : IFileGenerationStrategy
    {
        /// <summary>
        /// Same file output as the other file strategy: one page, one copy, errors logged and
        /// rethrown.
        /// </summary>
        public void FileGeneration(object plotEngine, object plotInfo, object plotPageInfo, string deviceName, string filePath)
        {
            // 获取 PlotEngine 和 PlotInfo 对象
            PlotEngine plotEngineInv = (PlotEngine)plotEngine;
            PlotInfo plotInfoInv = (PlotInfo)plotInfo;
            PlotPageInfo plotPageInfoInv = (PlotPageInfo)plotPageInfo;
            // GetDirectoryName needs a full path; the folder is made before plotting.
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
                Singleton<Logger>.Instance.Error(ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Runs the engine calls on the calling thread, since the CAD plot engine is main-thread
        /// only; the directory is prepared beforehand.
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
                // Engine exceptions reach the catch, the logger and the caller.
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
