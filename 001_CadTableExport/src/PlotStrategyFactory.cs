/*
 * Builds the plot strategy bundle for three ways of plotting. Every bundle gets fresh instances of
 * the same progress, layout, info, setting, validator, updater and end strategies. Only the
 * generation strategy differs: the default and DWF bundles both take a
 * FileOutputGenerationStrategy, and the real-plot bundle takes a DevicePlotGenerationStrategy.
 */
using EplotPlugin_Cad_Core.Common;

namespace CadTableExport
{
    /// <summary>
    /// 按出图方式组装打印策略：PDF 与 DWF 输出到文件，实体打印输出到设备
    /// </summary>
    public class PlotStrategyFactory
    {
        public PlotStrategy GetDefaultPlotStrategy()
        {
            return Create(new FileOutputGenerationStrategy());
        }

        public PlotStrategy GetDWFPlotStrategy()
        {
            return Create(new FileOutputGenerationStrategy());
        }

        public PlotStrategy GetRealPlotStrategy()
        {
            return Create(new DevicePlotGenerationStrategy());
        }

        /// <summary>
        /// Each call creates new strategy objects, so bundles share no state; the generation
        /// strategy goes into PdfGenerationStrategy whatever its kind.
        /// </summary>
        private static PlotStrategy Create(EplotPlugin_Cad_Core.Interface.PlotStrategy.SubStrategy.IFileGenerationStrategy generation)
        {
            return new PlotStrategy
            {
                PlotProgressDialogStrategy = new PlotProgressDialogStrategy(),
                LayoutStrategy = new LayoutStrategy(),
                PlotInfoStragtegy = new PlotInfoStrategy(),
                PlotSettingStragtegy = new PlotSettingStrategy(),
                PlotSettingValidatorStragtegy = new FullPlotSettingValidator(),
                PlotInfoValidatorStragtgy = new PlotInfoValidatorStrategy(),
                UpdatePlotProgressStrategy = new PlotProgressUpdater(),
                PdfGenerationStrategy = generation,
                EndPlotStrategy = new PlotEndStrategy()
            };
        }
    }
}
