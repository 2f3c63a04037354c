using EplotPlugin_Cad_Core.DataClass;

namespace EplotPlugin_Cad_ViewPlus.Net.ViewModels
{
    public class PlotFrameRow
    {
        public readonly RowPlotData Data;

        public PlotFrameRow(RowPlotData data)
        {
            Data = data;
        }

        public bool Plot { get; set; } = true;
        public int Index => Data.Index;
        public string Name => Data.FrameName;
        public string No => Data.FrameNo;
        public string Paper => Data.PaperFrame?.LocalName;
        public string Size => Data.PlotFrame.Width.ToString("0") + " x " + Data.PlotFrame.Height.ToString("0");
    }
}
