/*
 * Previews several copies of one block, a fixed step apart, while the user picks where the first
 * copy goes. Sampler stores the picked base point. WorldDraw opens the block definition in a
 * transaction and draws a temporary reference for each copy at base + i × step − offset.
 * EnumeratePositions yields the same base + i × step points, without the offset, so the copies can
 * be placed once the drag ends.
 */
using System;
using System.Collections.Generic;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;

namespace CadTableExport
{
	public class PageBlockJig : DrawJig
	{
		private readonly Database database;
		private readonly ObjectId blockId;
		private readonly Vector3d baseOffset;
		private readonly int count;
		private readonly Vector3d pageOffset;
		private Point3d basePoint;

		public PageBlockJig(Database db, ObjectId blockDefinitionId, Vector3d referenceOffset, int copies, Vector3d step)
		{
			database = db;
			blockId = blockDefinitionId;
			baseOffset = referenceOffset;
			// A copy count below one is raised to one, so at least one page is shown.
			count = Math.Max(1, copies);
			pageOffset = step;
			basePoint = Point3d.Origin;
		}

		public Point3d GetBasePoint() => basePoint;

		public IEnumerable<Point3d> EnumeratePositions()
		{
			for (int i = 0; i < count; i++)
			{
				// Example: step (210,0,0) and three copies give base, base+(210,0,0) and
				// base+(420,0,0).
				yield return basePoint + pageOffset.MultiplyBy(i);
			}
		}

		protected override SamplerStatus Sampler(JigPrompts prompts)
		{
			JigPromptPointOptions options = new JigPromptPointOptions("\n指定【第一页】左下角位置（回车确认）：");
			PromptPointResult result = prompts.AcquirePoint(options);
			if (result.Status != PromptStatus.OK)
			{
				return SamplerStatus.Cancel;
			}
			if (result.Value.IsEqualTo(basePoint))
			{
				return SamplerStatus.NoChange;
			}
			basePoint = result.Value;
			return SamplerStatus.OK;
		}

		protected override bool WorldDraw(ZwSoft.ZwCAD.GraphicsInterface.WorldDraw worldDraw)
		{
			using (Transaction transaction = database.TransactionManager.StartTransaction())
			{
				BlockTableRecord blockTableRecord = (BlockTableRecord)transaction.GetObject(blockId, OpenMode.ForRead);
				for (int i = 0; i < count; i++)
				{
					// Each reference is built only for drawing and is disposed straight away; the
					// shown code never adds it to the database.
					using (BlockReference blockReference = new BlockReference(basePoint + pageOffset.MultiplyBy(i) - baseOffset, blockId))
					{
						blockReference.ScaleFactors = new Scale3d(1.0);
						blockReference.Rotation = 0.0;
						worldDraw.Geometry.Draw(blockReference);
					}
				}
				transaction.Commit();
			}
			return true;
		}
	}
}
