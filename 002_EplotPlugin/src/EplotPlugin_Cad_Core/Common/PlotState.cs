/*
 * Holds two shared flags; PlotJobBuilder resets ExportTaskShut.TaskShut and checks it before each
 * drawing.
 */
namespace EplotPlugin_Cad_Core.Common
{
    public class PlotState
    {
        public bool IsRunningPlot { get; set; }
    }

    public class ExportTaskShut
    {
        public bool TaskShut { get; set; }
    }
}
