/*
 * Bundles the step strategies a plot run is assembled from: layout, plot info and settings with
 * their validators, progress dialog and updates, file generation, and ending. Each is a settable
 * property with no default, so any step not assigned is null.
 */
using EplotPlugin_Cad_Core.Interface.PlotStrategy.SubStrategy;

namespace EplotPlugin_Cad_Core.Common
{
    public class PlotStrategy
    {
        public IGetPlotProgressDialogStrategy PlotProgressDialogStrategy { get; set; }
        public IGetLayoutStrategy LayoutStrategy { get; set; }
        public IGetPlotInfoStragtegy PlotInfoStragtegy { get; set; }
        public IGetPlotSettingStragtegy PlotSettingStragtegy { get; set; }
        public IGetPlotSettingValidatorStragtegy PlotSettingValidatorStragtegy { get; set; }
        public IGetPlotInfoValidatorStragtgy PlotInfoValidatorStragtgy { get; set; }
        public IUpdatePlotProgressStrategy UpdatePlotProgressStrategy { get; set; }
        public IFileGenerationStrategy PdfGenerationStrategy { get; set; }
        public IEndPlotStrategy EndPlotStrategy { get; set; }
    }
}
