/*
 * Finds rectangular cells in a drawing from its horizontal and vertical lines. Vertical lines are
 * indexed by the lower-left corner of their extents, and horizontal lines by their full extents.
 * The horizontal lines are walked bottom-to-top and left-to-right. For each one, the code looks
 * for vertical lines starting at both of its ends, builds the top edge from their upper ends, and
 * records a cell when a matching horizontal line exists. SortLines sorts the caller's list in
 * place and returns that same list, so BuildMergedBounds both reorders and empties the caller's
 * horizontal list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace CadTableExport
{
    class BoundsMerger
    {
        /// <summary>
        /// The caller's horizontal lines, kept to build the segment index.
        /// </summary>
        private ArrayList horizontalLines;
        /// <summary>
        /// The same ArrayList object as horizontalLines once it is sorted. BuildMergedBounds
        /// removes entries from its front as it works.
        /// </summary>
        private ArrayList sortedHorizontalLines;
        private ArrayList verticalLines;
        /// <summary>
        /// Caches the result, so later calls to BuildMergedBounds return this same list without
        /// recomputing.
        /// </summary>
        private ArrayList mergedBounds;
        /// <summary>
        /// Receives a percentage that starts at 41 and is capped at 90, one step for each cell
        /// found.
        /// </summary>
        public Action<int> Progress;
        /// <summary>
        /// Maps a formatted lower-left corner key to the first vertical line with that key.
        /// </summary>
        private Hashtable verticalLinesByStart = new Hashtable();
        /// <summary>
        /// Maps a full extents key to the first horizontal line with that key.
        /// </summary>
        private Hashtable horizontalLinesBySegment = new Hashtable();

        
        /// <summary>
        /// The first argument holds the horizontal lines and the second the vertical lines; the
        /// sorted work list is built from the horizontal lines. The indexes below depend on this
        /// pairing.
        /// </summary>
        public BoundsMerger(ArrayList horizontalLines, ArrayList verticalLines)
        {
            this.horizontalLines = horizontalLines;
            this.verticalLines = verticalLines;
            IndexStartPoints();
            IndexSegments();
            this.sortedHorizontalLines = LineEndpoints.SortLines(horizontalLines);
        }

        
        /// <summary>
        /// Rounds to at most four decimals and drops trailing zeros, so points that agree to four
        /// decimals share a key. For example, (10.50001, 3) gives "x_10.5_y_3".
        /// </summary>
        public string FormatKey(Point3d point)
        {
            return "x_" + String.Format("{0:0.####}", point.X) + "_y_" + String.Format("{0:0.####}", point.Y);
        }


        
        /// <summary>
        /// For a vertical line the extents minimum is its lower end, which is the point a cell's
        /// bottom edge must touch.
        /// </summary>
        public string GetStartKey(Line line)
        {
            return this.FormatKey(line.GeometricExtents.MinPoint);
        }
        
        public string GetSegmentKey(Line line)
        {
            Point3d minPoint = line.GeometricExtents.MinPoint;
            Point3d maxPoint = line.GeometricExtents.MaxPoint;
            return "minPoint_" + this.FormatKey(minPoint) + "_maxpoint_" + this.FormatKey(maxPoint);
        }

        
        /// <summary>
        /// When two vertical lines share a key, the first one is kept and later ones are ignored.
        /// </summary>
        public void IndexStartPoints()
        {
            foreach (var item in verticalLines)
            {
                Line l = item as Line;
                string key = this.GetStartKey(l);
                if (!this.verticalLinesByStart.ContainsKey(key))
                {
                    this.verticalLinesByStart.Add(key, l);

                }
            }
        }

        
        /// <summary>
        /// Duplicate keys keep the first horizontal line, just as in IndexStartPoints.
        /// </summary>
        public void IndexSegments()
        {
            foreach (var item in horizontalLines)
            {
                Line l = item as Line;
                string key = this.GetSegmentKey(l);
                if (!this.horizontalLinesBySegment.ContainsKey(key))
                {
                    this.horizontalLinesBySegment.Add(key, l);

                }
            }
        }

        
        public ArrayList BuildMergedBounds()
        {
            if (mergedBounds != null)
            {
                return mergedBounds;
            }
            mergedBounds = new ArrayList();
            int process = 40;
            while (this.sortedHorizontalLines.Count > 0)
            {
                Line line = (Line)this.sortedHorizontalLines[0];

                // Extents corners are used instead of StartPoint and EndPoint, so line direction
                // does not matter.
                Point3d minpoint = line.GeometricExtents.MinPoint;
                Point3d maxpoint = line.GeometricExtents.MaxPoint;

                this.sortedHorizontalLines.RemoveAt(0);

                string minKey = this.FormatKey(minpoint);
                // The Hashtable indexer yields null for a missing key, which skips this bottom
                // line.
                Line leftLine = (Line)this.verticalLinesByStart[minKey];

                if (leftLine == null)
                {
                    continue;
                }

                string maxKey = this.FormatKey(maxpoint);
                Line rightLine = (Line)this.verticalLinesByStart[maxKey];
                if (rightLine == null)
                {
                    continue;
                }

                // Joins the upper ends of the two side lines, giving the edge a matching top line
                // must have.
                Line topLine = new Line(leftLine.GeometricExtents.MaxPoint, rightLine.GeometricExtents.MaxPoint);
                string key = this.GetSegmentKey(topLine);

                if (this.horizontalLinesBySegment.ContainsKey(key))
                {
                    // Removing these keys stops the two side lines and the top line from being
                    // matched again by later bottom lines.
                    this.verticalLinesByStart.Remove(minKey);
                    verticalLinesByStart.Remove(maxKey);
                    this.horizontalLinesBySegment.Remove(key);
                    // For example, a bottom line (0,0)-(10,0) with sides reaching y=5 and a top
                    // line (0,5)-(10,5) yields the bounds (0,0)-(10,5).
                    var bounds = new BoundBlock2d(
                       new Point2d(line.GeometricExtents.MinPoint.X, line.GeometricExtents.MinPoint.Y),
                       new Point2d(topLine.GeometricExtents.MaxPoint.X, topLine.GeometricExtents.MaxPoint.Y));
                    mergedBounds.Add(bounds);
                    process = process + 1;
                    this.Progress?.Invoke(process < 90 ? process : 90);
                }

            }
            return this.mergedBounds;
        }


    }
}
