/*
 * Sizes a Table by dragging its opposite corner away from a fixed start point. Sampler records the
 * cursor. Update measures the drag along the current UCS axes and shares the width and height
 * among columns and rows in proportion to the given weights. It then scales the text to each row's
 * height and regenerates the layout.
 */
using System;
using System.Linq;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;

namespace CadTableExport
{
	public class TableResizeJig : EntityJig, IDisposable
	{
		private readonly Table table;
		private readonly Point3d basePoint;
		private Point3d currentPoint;
		/// <summary>
		/// Update reads these per column and per row, so each array needs at least as many entries
		/// as the table has columns or rows.
		/// </summary>
		private readonly double[] columnWeights;
		private readonly double[] rowWeights;
		private readonly double columnWeightSum;
		private readonly double rowWeightSum;
		private readonly Vector3d xAxis;
		private readonly Vector3d yAxis;

		public TableResizeJig(Table tableEntity, Point3d startPoint, double[] columnRatios, double[] rowRatios)
			: base(tableEntity)
		{
			table = tableEntity;
			basePoint = startPoint;
			currentPoint = startPoint;
			columnWeights = columnRatios;
			rowWeights = rowRatios;
			// Sums are floored at 0.0001, so an empty or all-zero weight array cannot divide by
			// zero; every share then falls to the 0.5 minimum.
			columnWeightSum = Math.Max(0.0001, columnWeights.Sum());
			rowWeightSum = Math.Max(0.0001, rowWeights.Sum());
			// The axes are read from the active editor's UCS once, at construction, so the drag is
			// measured in that UCS throughout.
			Matrix3d currentUserCoordinateSystem = Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
			xAxis = currentUserCoordinateSystem.CoordinateSystem3d.Xaxis.GetNormal();
			yAxis = currentUserCoordinateSystem.CoordinateSystem3d.Yaxis.GetNormal();
			table.Position = basePoint;
		}

		protected override SamplerStatus Sampler(JigPrompts prompts)
		{
			JigPromptPointOptions options = new JigPromptPointOptions("\n拖拽对角点以确定表格范围：")
			{
				BasePoint = basePoint,
				UseBasePoint = true
			};
			PromptPointResult promptPointResult = prompts.AcquirePoint(options);
			if (promptPointResult.Status != PromptStatus.OK)
			{
				return SamplerStatus.Cancel;
			}
			if (promptPointResult.Value.IsEqualTo(currentPoint))
			{
				return SamplerStatus.NoChange;
			}
			currentPoint = promptPointResult.Value;
			return SamplerStatus.OK;
		}

		protected override bool Update()
		{
			Vector3d v = currentPoint - basePoint;
			double alongX = v.DotProduct(xAxis);
			double alongY = v.DotProduct(yAxis);
			double minWidth = 5.0;
			double minHeight = 5.0;
			// Drag distances below 5 are raised to 5. Example: a drag of (-30, 20) in UCS gives
			// width 30, height 20 and position start + (-30, 20).
			double width = Math.Max(minWidth, Math.Abs(alongX));
			double height = Math.Max(minHeight, Math.Abs(alongY));
			// The table position is its top-left corner: from the start point, back by the width
			// along X when dragged left and up by the height along Y when dragged up.
			Point3d position = basePoint + xAxis * (alongX < 0.0 ? -width : 0.0) + yAxis * (alongY > 0.0 ? height : 0.0);
			table.Position = position;
			for (int i = 0; i < table.NumColumns; i++)
			{
				// Example: weights 1, 2, 1 and width 40 give columns of 10, 20 and 10; any share
				// below 0.5 is raised to 0.5.
				double columnWidth = width * (columnWeights[i] / columnWeightSum);
				if (columnWidth < 0.5)
				{
					columnWidth = 0.5;
				}
				table.Columns[i].Width = columnWidth;
			}
			for (int j = 0; j < table.NumRows; j++)
			{
				double rowHeight = height * (rowWeights[j] / rowWeightSum);
				if (rowHeight < 0.5)
				{
					rowHeight = 0.5;
				}
				table.Rows[j].Height = rowHeight;
			}
			for (int k = 0; k < table.NumRows; k++)
			{
				double rowHeight = table.Rows[k].Height;
				// Text is 60% of row height but at least 1.8, so a row of 10 gets 6 and a row of 2
				// gets 1.8.
				double textHeight = Math.Max(1.8, rowHeight * 0.6);
				for (int l = 0; l < table.NumColumns; l++)
				{
					table.Cells[k, l].TextHeight = textHeight;
				}
			}
			table.GenerateLayout();
			return true;
		}

		public void Dispose()
		{
		}
	}
}
