/*
 * Sends one page to a plot device rather than to a file. The engine calls run in a fixed nested
 * order: begin document, begin page, generate graphics, end page, end document, then EndPlot. Each
 * begin has its matching end. Both methods run the same sequence on the calling thread. Failures
 * are logged and rethrown.
 */
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Interface.PlotStrategy.SubStrategy;
using System.Threading.Tasks;
using ZwSoft.ZwCAD.PlottingServices;

namespace CadTableExport
{
    // 打印到设备 使用task的asnyc和await；引擎调用留在调用线程（CAD 打印接口只能在主线程使用）
    internal class DevicePlotGenerationStrategy : IFileGenerationStrategy
    {
        public void FileGeneration(object plotEngine, object plotInfo, object plotPageInfo, string deviceName, string filePath)
        {
            // 获取 PlotEngine 和 PlotInfo 对象
            PlotEngine plotEngineInv = (PlotEngine)plotEngine;
            PlotInfo plotInfoInv = (PlotInfo)plotInfo;
            PlotPageInfo plotPageInfoInv = (PlotPageInfo)plotPageInfo;
            try
            {
                // 开始执行打印
                plotEngineInv.BeginDocument(plotInfoInv, deviceName, null, 1, false, "");
                // The true argument marks this page as the last sheet, so each document holds
                // exactly one page.
                plotEngineInv.BeginPage(plotPageInfoInv, plotInfoInv, true, null);
                plotEngineInv.BeginGenerateGraphics(null);
                plotEngineInv.EndGenerateGraphics(null);
                // 完成打印
                plotEngineInv.EndPage(null);
                // EndPlot comes after EndDocument, so the call returns only once the plot job is
                // finished.
                plotEngineInv.EndDocument(null);
                //20240908,可以使用这种 等待打印任务结束，这样lisp 也可以写
                plotEngineInv.EndPlot(null);
            }
            catch (System.Exception ex)
            {
                Singleton<Logger>.Instance.Error(ex.Message);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }
        // 20240914 异步方法，IFileGenerationStrategy 可异步可同步，没有返回值
        public async Task FileGenerationAsync(object plotEngine, object plotInfo, object plotPageInfo, string deviceName, string filePath)
        {
            // 获取 PlotEngine 和 PlotInfo 对象
            PlotEngine plotEngineInv = (PlotEngine)plotEngine;
            PlotInfo plotInfoInv = (PlotInfo)plotInfo;
            PlotPageInfo plotPageInfoInv = (PlotPageInfo)plotPageInfo;
            try
            {
                {
                    // There is no await here, so the whole sequence runs synchronously. An
                    // exception faults the returned task instead of being thrown at the call site.
                    plotEngineInv.BeginDocument(plotInfoInv, deviceName, null, 1, false, "");
                    plotEngineInv.BeginPage(plotPageInfoInv, plotInfoInv, true, null);
                    plotEngineInv.BeginGenerateGraphics(null);
                    plotEngineInv.EndGenerateGraphics(null);
                    // 完成打印
                    plotEngineInv.EndPage(null);
                    plotEngineInv.EndDocument(null);
                    //20240908,20240920 可以使用这种 等待打印任务结束，这样lisp 也可以写
                    plotEngineInv.EndPlot(null);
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
