/*
 * Moves a block reference with the cursor while it is being inserted. Sampler records each new
 * cursor point. Update then places the block at that point minus the offset given at construction,
 * so the cursor stays that offset away from the insertion point. GetCurrentPoint returns the last
 * point taken.
 */
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;

namespace CadTableExport
{
	public class BlockInsertJig : EntityJig
	{
		private readonly BlockReference block;
		private readonly Vector3d baseOffset;
		private Point3d currentPoint;

		public BlockInsertJig(BlockReference blockReference, Vector3d offset)
			: base(blockReference)
		{
			block = blockReference;
			baseOffset = offset;
			currentPoint = Point3d.Origin;
		}

		public Point3d GetCurrentPoint()
		{
			return currentPoint;
		}

		protected override SamplerStatus Sampler(JigPrompts prompts)
		{
			JigPromptPointOptions options = new JigPromptPointOptions("\n指定插入位置（按回车确定）：");
			PromptPointResult promptPointResult = prompts.AcquirePoint(options);
			if (promptPointResult.Status != PromptStatus.OK)
			{
				return SamplerStatus.Cancel;
			}
			// A repeated point returns NoChange, so Update and the redraw are skipped.
			if (promptPointResult.Value.IsEqualTo(currentPoint))
			{
				return SamplerStatus.NoChange;
			}
			currentPoint = promptPointResult.Value;
			return SamplerStatus.OK;
		}

		protected override bool Update()
		{
			block.Position = currentPoint - baseOffset;
			return true;
		}
	}
}
