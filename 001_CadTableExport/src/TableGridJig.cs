/*
 * Previews a table template filled with data rows, drawn as transient lines and text, while the
 * user picks its lower-left corner. Sampler stores the picked point, and Enter keeps the current
 * one. WorldDraw rebuilds the whole grid from basePoint on every redraw. It takes column edges
 * from the template widths and stacks row lines upward by cell height, with a header band on top.
 * It then draws the header labels and the cell values, found by each column's key.
 * ResolveAlignment turns a column's alignment text into an anchor and an attachment, and DrawText
 * applies fixed nudges for that attachment before drawing.
 */
using System.Collections.Generic;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using EplotPlugin_Cad_Core.DataClass;

namespace CadTableExport
{
	public class TableGridJig : DrawJig
	{
		private readonly TemplateDefinition BlankTable;
		private readonly List<Dictionary<string, string>> DrawData;
		private Point3d basePoint;
		/// <summary>
		/// Last accepted point; each sample is compared with it to detect that the cursor has not
		/// moved.
		/// </summary>
		private Point3d lastPoint;
		/// <summary>
		/// Inset, in drawing units, from the cell edges that ResolveAlignment uses for left, right,
		/// top and bottom alignment.
		/// </summary>
		private const double TextMargin = 1.0;

		public TableGridJig(TemplateDefinition template, List<Dictionary<string, string>> dataRows, Point3d origin)
		{
			BlankTable = template;
			DrawData = dataRows ?? new List<Dictionary<string, string>>();
			basePoint = origin;
			lastPoint = origin;
		}

		public Point3d GetBasePoint() => basePoint;

		protected override SamplerStatus Sampler(JigPrompts prompts)
		{
			JigPromptPointOptions options = new JigPromptPointOptions("\n移动以定位表格左下角，回车确定：")
			{
				UserInputControls = UserInputControls.NullResponseAccepted | UserInputControls.NoZeroResponseAccepted | UserInputControls.NoNegativeResponseAccepted | UserInputControls.Accept3dCoordinates
			};
			PromptPointResult pointResult = prompts.AcquirePoint(options);
			if (pointResult.Status == PromptStatus.OK)
			{
				if (pointResult.Value.IsEqualTo(lastPoint))
				{
					return SamplerStatus.NoChange;
				}
				basePoint = pointResult.Value;
				lastPoint = basePoint;
				return SamplerStatus.OK;
			}
			// Enter gives status None, allowed by NullResponseAccepted, and is answered with OK
			// while basePoint stays unchanged.
			if (pointResult.Status == PromptStatus.None)
			{
				return SamplerStatus.OK;
			}
			return SamplerStatus.Cancel;
		}

		protected override bool WorldDraw(ZwSoft.ZwCAD.GraphicsInterface.WorldDraw draw)
		{
			// With no columns there is nothing to size the grid from, so nothing is drawn.
			if (BlankTable == null || BlankTable.Columns == null || BlankTable.Columns.Count == 0)
			{
				return true;
			}
			// xs holds Columns.Count + 1 edge positions; widths 20 and 30 starting at X=100 give
			// 100, 120 and 150.
			List<double> xs = new List<double>(BlankTable.Columns.Count + 1);
			xs.Add(basePoint.X);
			for (int i = 0; i < BlankTable.Columns.Count; i++)
			{
				xs.Add(xs[i] + BlankTable.Columns[i].Width);
			}
			double xLeft = xs[0];
			double xRight = xs[xs.Count - 1];
			int rowCount = BlankTable.RowCount;
			// ys holds rowCount + 2 heights: the bottom line, the top of each row, and the header
			// top. Example: Y=0, three rows of height 8 and a header of 10 give 0, 8, 16, 24 and
			// 34.
			List<double> ys = new List<double>(rowCount + 2);
			ys.Add(basePoint.Y);
			double currentY = basePoint.Y;
			for (int j = 0; j < rowCount; j++)
			{
				currentY += BlankTable.CellHeight;
				ys.Add(currentY);
			}
			double tableTopY = currentY;
			double headerTopY = tableTopY + BlankTable.HeaderHeight;
			ys.Add(headerTopY);
			// Vertical lines run from the bottom up through the header band; horizontal lines span
			// the full table width.
			for (int k = 0; k < xs.Count; k++)
			{
				DrawLine(draw, new Point3d(xs[k], basePoint.Y, basePoint.Z), new Point3d(xs[k], headerTopY, basePoint.Z));
			}
			for (int l = 0; l < ys.Count; l++)
			{
				DrawLine(draw, new Point3d(xLeft, ys[l], basePoint.Z), new Point3d(xRight, ys[l], basePoint.Z));
			}
			for (int m = 0; m < BlankTable.Columns.Count; m++)
			{
				ColumnTemplate column = BlankTable.Columns[m];
				double left = xs[m];
				double right = xs[m + 1];
				// Header labels are aligned inside the band between tableTopY and headerTopY.
				ResolveAlignment(column.HeaderAlign, left, right, tableTopY, headerTopY, TextMargin, out var headerAlign, out var headerX, out var headerY);
				string text = column.ColumnText ?? string.Empty;
				// Header text heights below 0.1 are raised to 0.1. The header width ratio is used
				// as stored, while the cell ratio falls back to 1.0 when it is not positive.
				double headerTextHeight = ((BlankTable.Columns[m].HeaderTextHeight > 0.1) ? BlankTable.Columns[m].HeaderTextHeight : 0.1);
				double widthRatio = BlankTable.Columns[m].HeaderWidthRatio;
				DrawText(draw, text, new Point3d(headerX, headerY, basePoint.Z), headerAlign, headerTextHeight, widthRatio);
			}
			// Data rows beyond the template row count are not drawn, and rows with no data keep
			// blank cells.
			int dataRowsCount = ((DrawData == null) ? 0 : DrawData.Count);
			if (dataRowsCount > rowCount)
			{
				dataRowsCount = rowCount;
			}
			for (int n = 0; n < rowCount; n++)
			{
				// Rows are filled top-down: data row n takes the band from ys[rowCount-1-n] to
				// ys[rowCount-n]. With three rows, row 0 takes ys[2] to ys[3], the band just under
				// the header.
				int bottomLineIndex = rowCount - 1 - n;
				int topLineIndex = bottomLineIndex + 1;
				double bottom = ys[bottomLineIndex];
				double top = ys[topLineIndex];
				Dictionary<string, string> rowData = ((n < dataRowsCount) ? DrawData[n] : null);
				for (int col = 0; col < BlankTable.Columns.Count; col++)
				{
					ColumnTemplate column = BlankTable.Columns[col];
					double cellLeft = xs[col];
					double cellRight = xs[col + 1];
					string value = string.Empty;
					if (rowData != null)
					{
						string columnKey = column.ColumnKey;
						// A cell stays blank when the column has no key, the row lacks that key,
						// or the value is null.
						if (!string.IsNullOrEmpty(columnKey) && rowData.ContainsKey(columnKey) && rowData[columnKey] != null)
						{
							value = rowData[columnKey];
						}
					}
					ResolveAlignment(column.CellAlign, cellLeft, cellRight, bottom, top, TextMargin, out var cellAlign, out var cellX, out var cellY);
					double cellTextHeight = ((column.CellTextHeight > 0.1) ? column.CellTextHeight : 0.1);
					double widthRatio = ((column.CellWidthRatio > 0.0) ? column.CellWidthRatio : 1.0);
					DrawText(draw, value, new Point3d(cellX, cellY, basePoint.Z), cellAlign, cellTextHeight, widthRatio);
				}
			}
			return true;
		}

		/// <summary>
		/// Each grid line is drawn as a two-point polyline in the XY plane.
		/// </summary>
		private void DrawLine(ZwSoft.ZwCAD.GraphicsInterface.WorldDraw draw, Point3d start, Point3d end)
		{
			Point3dCollection points = new Point3dCollection();
			points.Add(start);
			points.Add(end);
			draw.Geometry.Polyline(points, Vector3d.ZAxis, System.IntPtr.Zero);
		}

		/// <summary>
		/// Draws text at the anchor from ResolveAlignment, moved by fixed amounts. Top and middle
		/// anchors move down 1 and bottom anchors move up 1. Left anchors move right 1, right
		/// anchors move left 1, and center anchors move left 4.5. The attachment only chooses these
		/// shifts; the text call receives just the shifted point.
		/// </summary>
		private void DrawText(ZwSoft.ZwCAD.GraphicsInterface.WorldDraw draw, string text, Point3d position, AttachmentPoint align, double textHeight, double widthRatio)
		{
			Vector3d normal = Vector3d.ZAxis;
			Vector3d direction = Vector3d.XAxis;
			double oblique = 0.0;
			double x = position.X;
			double y = position.Y;
			switch (align)
			{
			case AttachmentPoint.TopLeft:
			case AttachmentPoint.TopCenter:
			case AttachmentPoint.TopRight:
				y -= 1.0;
				break;
			case AttachmentPoint.BottomLeft:
			case AttachmentPoint.BottomCenter:
			case AttachmentPoint.BottomRight:
				y += 1.0;
				break;
			default:
				y -= 1.0;
				break;
			}
			switch (align)
			{
			case AttachmentPoint.TopRight:
			case AttachmentPoint.MiddleRight:
			case AttachmentPoint.BottomRight:
				x -= 1.0;
				break;
			case AttachmentPoint.TopLeft:
			case AttachmentPoint.MiddleLeft:
			case AttachmentPoint.BottomLeft:
				x += 1.0;
				break;
			default:
				x -= 4.5;
				break;
			}
			Point3d textPosition = new Point3d(x, y, position.Z);
			draw.Geometry.Text(textPosition, normal, direction, textHeight, widthRatio, oblique, text ?? string.Empty);
		}

		/// <summary>
		/// Turns alignment text into an anchor and an attachment. Text is lowercased and Chinese
		/// direction words are replaced with English ones before matching. Later checks override
		/// earlier ones: right beats left, center beats both, and top or bottom beats middle. A
		/// missing part defaults to center or middle, so null or unrecognised text ends up
		/// middle-center. Example: "左中" matches left and middle, giving MiddleLeft.
		/// </summary>
		private static void ResolveAlignment(string alignText, double left, double right, double bottom, double top, double margin, out AttachmentPoint attachment, out double x, out double y)
		{
			string text = ((alignText == null) ? "Center" : alignText.Trim().ToLower()).Replace("左", "left")
				.Replace("中", "middle")
				.Replace("右", "right")
				.Replace("上", "top")
				.Replace("下", "bottom")
				.Replace("中心", "center");
			string horizontal = null;
			string vertical = null;
			if (text.IndexOf("left") >= 0)
			{
				horizontal = "left";
			}
			if (text.IndexOf("right") >= 0)
			{
				horizontal = "right";
			}
			if (text.IndexOf("center") >= 0)
			{
				horizontal = "center";
			}
			if (text.IndexOf("middle") >= 0)
			{
				if (horizontal == null)
				{
					horizontal = "center";
				}
				vertical = "middle";
			}
			if (text.IndexOf("top") >= 0)
			{
				vertical = "top";
			}
			if (text.IndexOf("bottom") >= 0)
			{
				vertical = "bottom";
			}
			if (horizontal == null)
			{
				horizontal = "center";
			}
			if (vertical == null)
			{
				vertical = "middle";
			}
			// Example: left 100, right 150 and margin 1 give x = 101 for left, 149 for right and
			// 125 for center.
			if (horizontal == "left")
			{
				x = left + margin;
			}
			else if (horizontal == "right")
			{
				x = right - margin;
			}
			else
			{
				x = (left + right) * 0.5;
			}
			if (vertical == "top")
			{
				y = top - margin;
			}
			else if (vertical == "bottom")
			{
				y = bottom + margin;
			}
			else
			{
				y = (bottom + top) * 0.5;
			}
			if (horizontal == "left" && vertical == "top")
			{
				attachment = AttachmentPoint.TopLeft;
				return;
			}
			if (horizontal == "left" && vertical == "middle")
			{
				attachment = AttachmentPoint.MiddleLeft;
				return;
			}
			if (horizontal == "left" && vertical == "bottom")
			{
				attachment = AttachmentPoint.BottomLeft;
				return;
			}
			if (horizontal == "center" && vertical == "top")
			{
				attachment = AttachmentPoint.TopCenter;
				return;
			}
			if (horizontal == "center" && vertical == "middle")
			{
				attachment = AttachmentPoint.MiddleCenter;
				return;
			}
			if (horizontal == "center" && vertical == "bottom")
			{
				attachment = AttachmentPoint.BottomCenter;
				return;
			}
			if (horizontal == "right" && vertical == "top")
			{
				attachment = AttachmentPoint.TopRight;
				return;
			}
			if (horizontal == "right" && vertical == "middle")
			{
				attachment = AttachmentPoint.MiddleRight;
				return;
			}
			if (horizontal == "right" && vertical == "bottom")
			{
				attachment = AttachmentPoint.BottomRight;
				return;
			}
			attachment = AttachmentPoint.MiddleCenter;
		}
	}
}
