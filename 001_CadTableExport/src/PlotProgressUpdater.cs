/*
 * Writes a "current/total" task caption to the sheet progress line of a plot progress dialog.
 */
using EplotPlugin_Cad_Core.Interface.PlotStrategy.SubStrategy;
using ZwSoft.ZwCAD.PlottingServices;

namespace CadTableExport
{
    public class PlotProgressUpdater : IUpdatePlotProgressStrategy
    {
        public void UpdatePlotProgress(object ppd_obj, int inputobject_count, int finishout_count)
        {
            // 获取 PlotProgressDialog 对象
            PlotProgressDialog ppd = (PlotProgressDialog)ppd_obj;
            // A null argument casts to null and is skipped. An object of another type makes the
            // cast throw.
            if (ppd != null)
            {
                // The finished count is zero-based, so 0 finished of 5 shows 任务进度:1/5.
                ppd.set_PlotMsgString(PlotMessageIndex.SheetProgressCaption, "任务进度:" + (finishout_count + 1).ToString() + "/" + inputobject_count);
            }
        }
    }
}
