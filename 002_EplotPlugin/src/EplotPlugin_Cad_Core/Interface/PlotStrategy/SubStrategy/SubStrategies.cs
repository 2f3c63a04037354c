/*
 * Interfaces for each step of a plot run, matching the properties PlotStrategy bundles. Engines,
 * layouts, plot info, settings and dialogs all cross them as object. Only PlotFrameInfo, strings
 * and counts are typed.
 */
using System.Threading.Tasks;
using EplotPlugin_Cad_Core.DataClass;

namespace EplotPlugin_Cad_Core.Interface.PlotStrategy.SubStrategy
{
    public interface IFileGenerationStrategy
    {
        /// <summary>
        /// The sync and async forms take identical arguments; the async one returns a Task for the
        /// caller to await.
        /// </summary>
        void FileGeneration(object plotEngine, object plotInfo, object plotPageInfo, string deviceName, string filePath);

        Task FileGenerationAsync(object plotEngine, object plotInfo, object plotPageInfo, string deviceName, string filePath);
    }

    public interface IGetPlotSettingValidatorStragtegy
    {
        /// <summary>
        /// Receives the PlotFrameInfo whose Rotation, PlotCenter, Offset and Plotsize ToFrameInfos
        /// set, alongside the untyped setting and object.
        /// </summary>
        object GetPlotSettingValidator(object plotSetting, object objct, PlotFrameInfo plotFrameInfo);
    }

    public interface IUpdatePlotProgressStrategy
    {
        /// <summary>
        /// Takes the input count and the number finished so far, both as plain ints.
        /// </summary>
        void UpdatePlotProgress(object ppd_obj, int inputobject_count, int finishout_count);
    }

    public interface IEndPlotStrategy
    {
        void EndPlot(object plotProgressDialog, object oPlotEngine, int iFileTotalCount);
    }

    public interface IGetLayoutStrategy
    {
        object GetLayout(object oTrans);
    }

    public interface IGetPlotInfoStragtegy
    {
        object GetPlotInfo(object oLayout);
    }

    public interface IGetPlotInfoValidatorStragtgy
    {
        object GetPlotInfoValidator(object oPlotInfo);
    }

    public interface IGetPlotProgressDialogStrategy
    {
        object GetPlotProgressDialog(string DwgName, int d_countFile);
    }

    public interface IGetPlotSettingStragtegy
    {
        object GetPlotSetting(object oLayout);
    }
}
