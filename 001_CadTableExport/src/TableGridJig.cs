using System.Collections.Generic;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using EplotPlugin_Cad_Core.DataClass;

namespace CadTableExport
{
	/// <summary>
	/// Previews a blank table grid with data rows at a dragged lower-left corner; only transient
	/// graphics are drawn, nothing is added to the database.
	/// </summary>
	public class TableGridJig : DrawJig
	{
		private readonly TemplateDefinition BlankTable;
		private readonly List<Dictionary<string, string>> DrawData;
		private Point3d basePoint;
		private Point3d lastPoint;
		private const double TextMargin = 1.0;

		public TableGridJig(TemplateDefinition template, List<Dictionary<string, string>> list, Point3d origin)
		{
			BlankTable = template;
			// A null data list is treated as empty, so the grid still draws with blank cells.
			DrawData = list ?? new List<Dictionary<string, string>>();
			basePoint = origin;
			lastPoint = origin;
		}

		public Point3d GetBasePoint() => basePoint;

		protected override SamplerStatus Sampler(JigPrompts prompts)
		{
			JigPromptPointOptions val = new JigPromptPointOptions("\n移动以定位表格左下角，回车确定：")
			{
				UserInputControls = UserInputControls.NullResponseAccepted | UserInputControls.NoZeroResponseAccepted | UserInputControls.NoNegativeResponseAccepted | UserInputControls.Accept3dCoordinates
			};
			PromptPointResult pointResult = prompts.AcquirePoint(val);
			if (pointResult.Status == PromptStatus.OK)
			{
				// Returning NoChange for an unchanged point avoids redrawing the whole grid on
				// every mouse sample.
				if (pointResult.Value.IsEqualTo(lastPoint))
				{
					return SamplerStatus.NoChange;
				}
				basePoint = pointResult.Value;
				lastPoint = basePoint;
				return SamplerStatus.OK;
			}
			// Enter with no point (allowed by NullResponseAccepted) accepts the last dragged
			// position instead of cancelling.
			if (pointResult.Status == PromptStatus.None)
			{
				return SamplerStatus.OK;
			}
			return SamplerStatus.Cancel;
		}

		protected override bool WorldDraw(ZwSoft.ZwCAD.GraphicsInterface.WorldDraw draw)
		{
			// With no columns there is nothing to lay out, so nothing is drawn.
			if (BlankTable == null || BlankTable.Columns == null || BlankTable.Columns.Count == 0)
			{
				return true;
			}
			// Holds the column edge X values, one more than the column count; widths 10 and 20
			// from X=0 give 0, 10, 30.
			List<double> list = new List<double>(BlankTable.Columns.Count + 1);
			list.Add(basePoint.X);
			for (int i = 0; i < BlankTable.Columns.Count; i++)
			{
				list.Add(list[i] + BlankTable.Columns[i].Width);
			}
			double num = list[0];
			double num2 = list[list.Count - 1];
			int rowCount = BlankTable.RowCount;
			// Holds the row edge Y values, running bottom-up: RowCount data rows of CellHeight,
			// then the header on top.
			List<double> list2 = new List<double>(rowCount + 2);
			list2.Add(basePoint.Y);
			double item = basePoint.Y;
			for (int j = 0; j < rowCount; j++)
			{
				item += BlankTable.CellHeight;
				list2.Add(item);
			}
			double num3 = item;
			// The header band sits above all data rows, so the grid top is the data top plus
			// HeaderHeight.
			double num4 = num3 + BlankTable.HeaderHeight;
			list2.Add(num4);
			for (int k = 0; k < list.Count; k++)
			{
				DrawLine(draw, new Point3d(list[k], basePoint.Y, basePoint.Z), new Point3d(list[k], num4, basePoint.Z));
			}
			for (int l = 0; l < list2.Count; l++)
			{
				DrawLine(draw, new Point3d(num, list2[l], basePoint.Z), new Point3d(num2, list2[l], basePoint.Z));
			}
			for (int m = 0; m < BlankTable.Columns.Count; m++)
			{
				ColumnTemplate val = BlankTable.Columns[m];
				double left = list[m];
				double right = list[m + 1];
				ResolveAlignment(val.HeaderAlign, left, right, num3, num4, 1.0, out var headerAlign, out var headerX, out var headerY);
				string text = ((val.ColumnText == null) ? (val.ColumnText ?? string.Empty) : val.ColumnText);
				// Header text height is clamped to at least 0.1 so a zero or missing height still
				// gives visible text.
				double num5 = ((BlankTable.Columns[m].HeaderTextHeight > 0.1) ? BlankTable.Columns[m].HeaderTextHeight : 0.1);
				double heightText = BlankTable.Columns[m].HeaderWidthRatio;
				DrawText(draw, text, new Point3d(headerX, headerY, basePoint.Z), headerAlign, num5, heightText);
			}
			// Rows beyond RowCount are not previewed; extra data items are ignored.
			int num6 = ((DrawData == null) ? 0 : DrawData.Count);
			if (num6 > rowCount)
			{
				num6 = rowCount;
			}
			for (int n = 0; n < rowCount; n++)
			{
				// Data row 0 goes in the top data row, just under the header, and later rows go
				// downward.
				int num7 = rowCount - 1 - n;
				int num8 = num7 + 1;
				double bottom = list2[num7];
				double top = list2[num8];
				Dictionary<string, string> dictionary = ((n < num6) ? DrawData[n] : null);
				for (int num9 = 0; num9 < BlankTable.Columns.Count; num9++)
				{
					ColumnTemplate val = BlankTable.Columns[num9];
					double left2 = list[num9];
					double right2 = list[num9 + 1];
					string value = string.Empty;
					if (dictionary != null)
					{
						string columnText = val.ColumnKey;
						// A cell stays blank when the column has no key, the row lacks that key,
						// or the value is null.
						if (!string.IsNullOrEmpty(columnText) && dictionary.ContainsKey(columnText) && dictionary[columnText] != null)
						{
							value = dictionary[columnText];
						}
					}
					ResolveAlignment(val.CellAlign, left2, right2, bottom, top, 1.0, out var cellAlign, out var cellX, out var cellY);
					double num10 = ((val.CellTextHeight > 0.1) ? val.CellTextHeight : 0.1);
					// A non-positive width ratio falls back to 1.0.
					double heightText = ((val.CellWidthRatio > 0.0) ? val.CellWidthRatio : 1.0);
					DrawText(draw, value, new Point3d(cellX, cellY, basePoint.Z), cellAlign, num10, heightText);
				}
			}
			return true;
		}

		private void DrawLine(ZwSoft.ZwCAD.GraphicsInterface.WorldDraw draw, Point3d start, Point3d end)
		{
			Point3dCollection val = new Point3dCollection();
			val.Add(start);
			val.Add(end);
			Point3dCollection val2 = val;
			draw.Geometry.Polyline(val2, Vector3d.ZAxis, System.IntPtr.Zero);
		}

		/// <summary>
		/// Text is nudged 1 unit inward from the attachment point; centred columns shift 4.5 units
		/// left instead.
		/// </summary>
		private void DrawText(ZwSoft.ZwCAD.GraphicsInterface.WorldDraw draw, string text, Point3d position, AttachmentPoint align, double textHeight, double widthRatio)
		{
			Vector3d normal = Vector3d.ZAxis;
			Vector3d direction = Vector3d.XAxis;
			double heightText = widthRatio;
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
			Point3d vector = new Point3d(x, y, position.Z);
			draw.Geometry.Text(vector, normal, direction, textHeight, heightText, oblique, text ?? string.Empty);
		}

		/// <summary>
		/// Parses a free-form alignment such as "top left" or "左上" into an attachment point and
		/// anchor; a missing or unrecognised part defaults to centre and middle.
		/// </summary>
		private static void ResolveAlignment(string alignText, double left, double right, double bottom, double top, double margin, out AttachmentPoint attachment, out double x, out double y)
		{
			// Each single character is replaced before the two-character pair, so "中心" becomes
			// "middle心" and is read as middle, not center.
			string text = ((alignText == null) ? "Center" : alignText.Trim().ToLower()).Replace("左", "left")
				.Replace("中", "middle")
				.Replace("右", "right")
				.Replace("上", "top")
				.Replace("下", "bottom")
				.Replace("中心", "center");
			string text2 = null;
			string text3 = null;
			// Later checks overwrite earlier ones: "center" wins over "left" or "right", and
			// "bottom" wins over "top".
			if (text.IndexOf("left") >= 0)
			{
				text2 = "left";
			}
			if (text.IndexOf("right") >= 0)
			{
				text2 = "right";
			}
			if (text.IndexOf("center") >= 0)
			{
				text2 = "center";
			}
			if (text.IndexOf("middle") >= 0)
			{
				// "Middle" with no horizontal word sets only the vertical part, while horizontal
				// defaults to center.
				if (text2 == null)
				{
					text2 = "center";
				}
				text3 = "middle";
			}
			if (text.IndexOf("top") >= 0)
			{
				text3 = "top";
			}
			if (text.IndexOf("bottom") >= 0)
			{
				text3 = "bottom";
			}
			if (text2 == null)
			{
				text2 = "center";
			}
			if (text3 == null)
			{
				text3 = "middle";
			}
			// Left, right, top and bottom anchors sit `margin` inside the cell edge; centre and
			// middle use the midpoint.
			if (text2 == "left")
			{
				x = left + margin;
			}
			else if (text2 == "right")
			{
				x = right - margin;
			}
			else
			{
				x = (left + right) * 0.5;
			}
			if (text3 == "top")
			{
				y = top - margin;
			}
			else if (text3 == "bottom")
			{
				y = bottom + margin;
			}
			else
			{
				y = (bottom + top) * 0.5;
			}
			if (text2 == "left" && text3 == "top")
			{
				attachment = AttachmentPoint.TopLeft;
				return;
			}
			if (text2 == "left" && text3 == "middle")
			{
				attachment = AttachmentPoint.MiddleLeft;
				return;
			}
			if (text2 == "left" && text3 == "bottom")
			{
				attachment = AttachmentPoint.BottomLeft;
				return;
			}
			if (text2 == "center" && text3 == "top")
			{
				attachment = AttachmentPoint.TopCenter;
				return;
			}
			if (text2 == "center" && text3 == "middle")
			{
				attachment = AttachmentPoint.MiddleCenter;
				return;
			}
			if (text2 == "center" && text3 == "bottom")
			{
				attachment = AttachmentPoint.BottomCenter;
				return;
			}
			if (text2 == "right" && text3 == "top")
			{
				attachment = AttachmentPoint.TopRight;
				return;
			}
			if (text2 == "right" && text3 == "middle")
			{
				attachment = AttachmentPoint.MiddleRight;
				return;
			}
			if (text2 == "right" && text3 == "bottom")
			{
				attachment = AttachmentPoint.BottomRight;
				return;
			}
			attachment = AttachmentPoint.MiddleCenter;
		}
	}
}
