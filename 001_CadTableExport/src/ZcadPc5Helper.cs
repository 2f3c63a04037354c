/*
 * Concrete ZwCAD subclass of the empty abstract Pc3Helper, adding no members of its own.
 */
using EplotPlugin_Cad_Core.AbstractClass;

namespace EplotPlugin_Cad_Core.Common.Pc3Helper
{
    /// <summary>
    /// 中望 pc5 打印机配置帮助类
    /// </summary>
    public class ZcadPc5Helper : EplotPlugin_Cad_Core.AbstractClass.Pc3Helper
    {
        public ZcadPc5Helper(AbstractPlotter plotter)
        {
        }
    }
}
