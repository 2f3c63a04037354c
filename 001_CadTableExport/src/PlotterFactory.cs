/*
 * Builds plotter objects for the plotting core. Each plotter is paired with a strategy from a new
 * PlotStrategyFactory and has its Factory set back to this factory. GetPc3Helper picks the common
 * plotter or the DWF plotter according to the configured plotter type and wraps it in a
 * ZcadPc5Helper. It stores that helper in a static field, replacing the previous helper on every
 * call.
 */
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.AbstractClass;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.Common.Pc3Helper;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Enum;
using EplotPlugin_Cad_Core.Interface;
using EplotPlugin_Cad_Core.Utils;

namespace CadTableExport
{
    public class PlotterFactory : AbstractFactory
    {
        private static Pc3Helper _pc3Helper;
        /// <summary>
        /// Shared instance, created when the class initialises.
        /// </summary>
        public static PlotterFactory Instance = new PlotterFactory();

        public override Pc3Helper GetPc3Helper()
        {
            // Any plotter type other than pt_Common selects the DWF plotter.
            var plotter = Singleton<Config>.Instance.PlotterType == Enum_Type_PlotterType.pt_Common ? 
                GetPlotter() : GetDWFPlotter();
            plotter.Factory = this;

            _pc3Helper = new ZcadPc5Helper(plotter);
            return _pc3Helper;
        }

        public override AbstractPlotter GetPlotter()
        {
            var strategyFactory = new PlotStrategyFactory();
            var strategy = strategyFactory.GetDefaultPlotStrategy();

            var plotter = new CadPlotter(strategy);
            plotter.Factory = this;
            return plotter;
        }

        public override AbstractPlotter GetRealPlotter()
        {
            var strategyFactory = new PlotStrategyFactory();
            var strategy = strategyFactory.GetRealPlotStrategy();

            // The real plotter is a PlotTaskExecutor driven by the real plot strategy, unlike the
            // default CadPlotter.
            var plotter = new global::DwfExport.PlotTaskExecutor(strategy);
            plotter.Factory = this;
            return plotter;
        }

        public override AbstractPlotter GetDWFPlotter()
        {
            var strategyFactory = new PlotStrategyFactory();
            var strategy = strategyFactory.GetDWFPlotStrategy();

            var plotter = new global::DwfExport.DwfPlotter(strategy);
            plotter.Factory = this;
            return plotter;
        }
    }
}
