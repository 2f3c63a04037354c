/*
 * Declares the abstract contracts the core relies on for each CAD platform: a factory that
 * produces the pc3 helper and three plotter kinds, access to environment variables, and conversion
 * between CoreTableModel and the platform's table objects.
 */
using EplotPlugin_Cad_Core.Common.CadToExcel;

namespace EplotPlugin_Cad_Core.AbstractClass
{
    public abstract class Pc3Helper
    {
    }

    public abstract class AbstractFactory
    {
        public abstract Pc3Helper GetPc3Helper();

        public abstract AbstractPlotter GetPlotter();

        public abstract AbstractPlotter GetRealPlotter();

        public abstract AbstractPlotter GetDWFPlotter();
    }

    public abstract class AbstractEnv
    {
        public abstract void AddPath(string environmentName, string path);

        public abstract string GetEnv(string envName);

        public abstract void SetEnv(string envName, string envVal);
    }

    public abstract class AbstractCadTableBuilder
    {
        /// <summary>
        /// Returned as object; CadTableXlsxLoader casts the result to a ZwCAD Table before adding
        /// it to the drawing.
        /// </summary>
        public abstract object BuildFromCoreModel(CoreTableModel model);

        public abstract object MapCoreAlign(CoreHAlign h, CoreVAlign v);

        public abstract CoreTableModel ToCoreModel(object table);

        public abstract CoreTableModel SelectCadTableToModel();
    }
}
