/*
 * Carries the outcome of an object selection: a cancel flag, the selected objects as an untyped
 * object, and an associated PlotFrame.
 */
using EplotPlugin_Cad_Core.DataClass;

namespace EplotPlugin_Cad_Core.Common
{
    public class SelectObjectIdsData
    {
        public SelectObjectIdsData(bool isCancel, object selectObjects, PlotFrame plotFrame)
        {
            IsCancel = isCancel;
            SelectObjects = selectObjects;
            PlotFrame = plotFrame;
        }

        public bool IsCancel { get; set; }
        public object SelectObjects { get; set; }
        public PlotFrame PlotFrame { get; set; }
    }
}
