/*
 * Drags a Table entity so its position follows the cursor. The constructor rejects a null table
 * and lays it out at the origin. Sampler stores each new cursor point, and Update moves the table
 * there and regenerates its layout so the preview matches.
 */
using System;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;

namespace CadTableExport
{
	public class TablePlacementJig : EntityJig
	{
		private readonly Table table;
		private Point3d position;

		public TablePlacementJig(Table tableEntity)
			: base(tableEntity)
		{
			table = tableEntity ?? throw new ArgumentNullException("table");
			position = Point3d.Origin;
			table.Position = position;
			table.GenerateLayout();
		}

		protected override SamplerStatus Sampler(JigPrompts prompts)
		{
			JigPromptPointOptions options = new JigPromptPointOptions("\n移动以预览表格，单击放置");
			PromptPointResult promptPointResult = prompts.AcquirePoint(options);
			// Any status other than OK, Enter included, cancels the drag.
			if (promptPointResult.Status != PromptStatus.OK)
			{
				return SamplerStatus.Cancel;
			}
			if (promptPointResult.Value.IsEqualTo(position))
			{
				return SamplerStatus.NoChange;
			}
			position = promptPointResult.Value;
			return SamplerStatus.OK;
		}

		protected override bool Update()
		{
			table.Position = position;
			table.GenerateLayout();
			return true;
		}
	}
}
