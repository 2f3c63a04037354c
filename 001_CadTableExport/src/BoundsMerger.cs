using System;
using System.Collections;
using System.Collections.Generic;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace CadTableExport
{
    class BoundsMerger
    {
        private ArrayList partLines;
        private ArrayList sortBoardLines;
        private ArrayList borderLineList;
        private ArrayList newpartLines;
        public Action<int> Progress;
        private Hashtable minLine = new Hashtable();
        private Hashtable maxLine = new Hashtable();

        
        /// <summary>
        /// The fields are cross-assigned: partLines holds the first argument and borderLineList the
        /// second, while the sorted work list is built from the first argument. The indexes below
        /// depend on this pairing.
        /// </summary>
        public BoundsMerger(ArrayList borderLineList, ArrayList partLines)
        {
            this.partLines = borderLineList;
            this.borderLineList = partLines;
            // Both indexes must be filled before BuildMergedBounds runs, since it only looks lines
            // up by key.
            IndexStartPoints();
            IndexSegments();
            this.sortBoardLines = LineEndpoints.SortLines(borderLineList);
        }

        
        public string FormatKey(Point3d point)
        {
            // Keys round coordinates to four decimals, so points must match to that precision to
            // be found; e.g. (1.00004, 2) and (1, 2) share the key x_1_y_2.
            return "x_" + String.Format("{0:0.####}", point.X) + "_y_" + String.Format("{0:0.####}", point.Y);
        }


        
        public string GetStartKey(Line line)
        {
            Point3d point = line.GeometricExtents.MinPoint;
            return this.FormatKey(point);
        }
        
        public string GetSegmentKey(Line line)
        {
            Point3d minPoint = line.GeometricExtents.MinPoint;
            Point3d maxPoint = line.GeometricExtents.MaxPoint;
            return "minPoint_" + this.FormatKey(minPoint) + "_maxpoint_" + this.FormatKey(maxPoint);
        }

        
        public void IndexStartPoints()
        {
            // Indexes lines by their extents minimum point; when several share that point only the
            // first is kept.
            foreach (var item in borderLineList)
            {
                Line l = item as Line;
                string key = this.GetStartKey(l);
                if (!this.minLine.ContainsKey(key))
                {
                    this.minLine.Add(key, l);

                }
            }
        }

        
        public void IndexSegments()
        {
            // Indexes lines by the whole min/max extents; duplicates keep the first line.
            foreach (var item in partLines)
            {
                Line l = item as Line;
                string key = this.GetSegmentKey(l);
                if (!this.maxLine.ContainsKey(key))
                {
                    this.maxLine.Add(key, l);

                }
            }
        }

        
        /// <summary>
        /// Runs once and caches the result; later calls return the same list even if the inputs
        /// change.
        /// </summary>
        public ArrayList BuildMergedBounds()
        {
            if (newpartLines != null)
            {
                return newpartLines;
            }
            newpartLines = new ArrayList();
            // Progress starts at 40 and rises by one per rectangle found, capped at 90.
            int process = 40;
            while (this.sortBoardLines.Count > 0)
            {
                Line line = (Line)this.sortBoardLines[0];

                Point3d minpoint = line.GeometricExtents.MinPoint;
                Point3d maxpoint = line.GeometricExtents.MaxPoint;

                // Every line is consumed whether or not it closes a rectangle, so the loop always
                // ends.
                this.sortBoardLines.RemoveAt(0);

                string minKey = this.FormatKey(minpoint);
                // A rectangle needs an indexed line starting at each end of this line, and a line
                // joining their far ends.
                Line line2 = (Line)this.minLine[minKey];

                if (line2 == null)
                {
                    continue;
                }

                string maxKey = this.FormatKey(maxpoint);
                Line line4 = (Line)this.minLine[maxKey];
                if (line4 == null)
                {
                    continue;
                }

                Line line5 = new Line(line2.GeometricExtents.MaxPoint, line4.GeometricExtents.MaxPoint);
                string key = this.GetSegmentKey(line5);

                if (this.maxLine.ContainsKey(key))
                {
                    // Matched entries are removed so no line joins more than one rectangle.
                    this.minLine.Remove(minKey);
                    minLine.Remove(maxKey);
                    this.maxLine.Remove(key);
                    // The rectangle runs from this line's minimum point to the far joining line's
                    // maximum point.
                    var templine = new BoundBlock2d(
                       new Point2d(line.GeometricExtents.MinPoint.X, line.GeometricExtents.MinPoint.Y),
                       new Point2d(line5.GeometricExtents.MaxPoint.X, line5.GeometricExtents.MaxPoint.Y));
                    newpartLines.Add(templine);
                    process = process + 1;
                    this.Progress?.Invoke(process < 90 ? process : 90);
                }

            }
            return this.newpartLines;
        }


    }
}
