/*
 * Geometry types for plot frames: a 2D point, margins, a paper description, the frame rectangle,
 * and the per-frame row and job records built from it. PlotFrame is a rectangle given by its
 * lower-left and upper-right corners plus an optional layout name. It adds derived size and
 * center, and value equality so frames can be compared or used as keys. RowPlotData pairs a frame
 * with its index, paper and title text. PlotFrameInfo carries the settings ToFrameInfos fills in
 * for plotting one frame.
 */
using System;
using EplotPlugin_Cad_Core.Enum;

namespace EplotPlugin_Cad_Core.DataClass
{
    /// <summary>
    /// Mutable reference type without value equality; PlotFrame compares its X and Y directly
    /// instead.
    /// </summary>
    public class Core_Point2d
    {
        public Core_Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public class Padding
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class PaperFrame
    {
        public PaperFrame(double width, double height, Padding padding, string id, string localName)
        {
            Width = width;
            Height = height;
            Padding = padding;
            Id = id;
            LocalName = localName;
        }

        public double Width { get; set; }
        public double Height { get; set; }
        public Padding Padding { get; set; }
        public string Id { get; set; }
        public string LocalName { get; set; }
        public bool IsWidthHightReverse { get; set; }
    }

    public class PlotFrame : IEquatable<PlotFrame>
    {
        public PlotFrame(Core_Point2d leftBottom, Core_Point2d rightTop)
        {
            LeftBottomPoint = leftBottom;
            RightTopPoint = rightTop;
        }

        public Core_Point2d LeftBottomPoint { get; set; }
        public Core_Point2d RightTopPoint { get; set; }
        /// <summary>
        /// May be null; two frames with null layout names compare equal on that field.
        /// </summary>
        public string? LayeroutName { get; set; }
        public PaperFrame PaperFrame { get; set; }

        /// <summary>
        /// Sizes are not made absolute, so corners given in reverse give negative values. Example:
        /// (0,0) to (420,297) gives Width 420, Height 297, center (210, 148.5) and ShortSide 297.
        /// </summary>
        public double Width => RightTopPoint.X - LeftBottomPoint.X;
        public double Height => RightTopPoint.Y - LeftBottomPoint.Y;
        public double CenterX => (LeftBottomPoint.X + RightTopPoint.X) / 2;
        public double CenterY => (LeftBottomPoint.Y + RightTopPoint.Y) / 2;
        public double ShortSide => Math.Min(Width, Height);

        /// <summary>
        /// Compares corner coordinates with exact double equality and layout names ordinally.
        /// PaperFrame is not compared, so frames that differ only in paper are equal. A null corner
        /// on either side throws.
        /// </summary>
        public bool Equals(PlotFrame other)
        {
            return other != null && LeftBottomPoint.X == other.LeftBottomPoint.X && LeftBottomPoint.Y == other.LeftBottomPoint.Y
                && RightTopPoint.X == other.RightTopPoint.X && RightTopPoint.Y == other.RightTopPoint.Y && LayeroutName == other.LayeroutName;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PlotFrame);
        }

        public override int GetHashCode()
        {
            // Hashes the same five values Equals compares, keeping the two consistent. A frame
            // whose corners change after it is put in a set or dictionary is no longer found
            // there.
            return (LeftBottomPoint.X, LeftBottomPoint.Y, RightTopPoint.X, RightTopPoint.Y, LayeroutName).GetHashCode();
        }
    }

    public class PlotFrameInfo
    {
        public PlotFrame PlotFrame { get; set; }
        public string FileSavePath { get; set; }
        public string Plotsize { get; set; }
        public int Index { get; set; }
        public string RealPlotterName { get; set; }
        public string RealPlotterPlotSize { get; set; }
        public string Scale { get; set; }
        public bool PlotCenter { get; set; }
        /// <summary>
        /// Each instance gets its own zero offset, so changing one does not affect others.
        /// </summary>
        public Core_Point2d Offset { get; set; } = new Core_Point2d(0, 0);
        public string PlotStyle { get; set; }
        /// <summary>
        /// Defaults to Landscape, the first member.
        /// </summary>
        public Enum_Type_Rotation Rotation { get; set; }
    }

    public class RowPlotData
    {
        public PlotFrame PlotFrame { get; set; }
        public int Index { get; set; }
        public PaperFrame PaperFrame { get; set; }
        public string FrameName { get; set; }
        public string FrameNo { get; set; }
    }
}
