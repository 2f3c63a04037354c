/*
 * Abstract CAD-side table bridge: loads an xlsx file into the drawing and reads drawing entities
 * back as cell contents.
 */
using System.Collections.Generic;
using EplotPlugin_Cad_Core.Common.CadToExcel;

namespace EplotPlugin_Cad_Core.AbstractClass
{
    public abstract class AbstractCadTableToXlsxDetector
    {
        public abstract void LoadXlsxFileToCad(string path);

        public abstract List<CadTableCellContent> CadEntitiesToTableCellContents();
    }
}
