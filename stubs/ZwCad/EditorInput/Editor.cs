// Stand-in of the CAD host's API (ZwSoft.ZwCAD.EditorInput), written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.EditorInput
{
    // Prompts read one line each: points "x,y[,z]" ("@dx,dy" from a base point), entities by
    // handle ("1A" hex, "(26)" decimal) or by a point inside them, selections as "x1,y1 x2,y2" or "all". An empty line is
    // Enter, the end of input is Esc.
    public class Editor
    {
        private double viewWidth, viewHeight;
        private Point2d viewCenter;

        internal Editor(Document document)
        {
            Document = document;
        }

        // Stand-in API: when set, prompts read these lines instead of standard input (tests fill it).
        public static Queue<string> InputLines { get; set; }

        public Document Document { get; }

        /// <summary>
        /// Always the identity, whatever UCS is current; the host returns the current UCS matrix.
        /// </summary>
        public Matrix3d CurrentUserCoordinateSystem => Matrix3d.Identity;

        /// <summary>
        /// Always null here; the host returns the id of the active viewport.
        /// </summary>
        public ObjectId ActiveViewportId => ObjectId.Null;

        internal static string ReadLine(string prompt)
        {
            Console.Write(prompt);
            string line = InputLines != null ? (InputLines.Count > 0 ? InputLines.Dequeue() : null) : Console.ReadLine();
            if (InputLines != null || Console.IsInputRedirected)
            {
                Console.WriteLine(line ?? "*Cancel*");
            }
            return line?.Trim();
        }

        internal static bool TryParsePoint(string text, out Point3d point)
        {
            point = Point3d.Origin;
            string[] parts = text.Split(',');
            var v = new double[3];
            if (parts.Length < 2 || parts.Length > 3)
            {
                return false;
            }
            for (int i = 0; i < parts.Length; i++)
            {
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                {
                    return false;
                }
            }
            point = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        public void WriteMessage(string message)
        {
            Console.Write(message);
        }

        public PromptPointResult GetPoint(string message)
        {
            return GetPoint(new PromptPointOptions(message));
        }

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            while (true)
            {
                string line = ReadLine(options.Message);
                if (line == null)
                {
                    return new PromptPointResult(PromptStatus.Cancel, Point3d.Origin);
                }
                if (line.Length == 0)
                {
                    return new PromptPointResult(PromptStatus.None, Point3d.Origin);
                }
                bool relative = line.StartsWith("@") && options.UseBasePoint;
                if (TryParsePoint(relative ? line.Substring(1) : line, out Point3d point))
                {
                    return new PromptPointResult(PromptStatus.OK, relative ? options.BasePoint + (point - Point3d.Origin) : point);
                }
                WriteMessage("\nInvalid point.");
            }
        }

        public PromptPointResult GetCorner(PromptCornerOptions options)
        {
            return GetPoint(options);
        }

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                string line = ReadLine(options.Message);
                if (line == null || line.Length == 0)
                {
                    return new PromptEntityResult(line == null ? PromptStatus.Cancel : PromptStatus.None, ObjectId.Null);
                }
                List<Entity> found;
                if (TryParsePoint(line, out Point3d point))
                {
                    // A point hits any entity whose extents box holds it, smallest box first; the
                    // host tests the geometry under the pick box.
                    found = SpaceEntities().Where(e => Test(e, x => x.MinPoint.X <= point.X && x.MinPoint.Y <= point.Y && x.MaxPoint.X >= point.X && x.MaxPoint.Y >= point.Y))
                        .OrderBy(e => Area(e)).ToList();
                }
                else
                {
                    found = SpaceEntities().Where(e => HandleMatches(e.ObjectId, line)).ToList();
                }
                Entity entity = found.FirstOrDefault(options.Allows);
                if (entity != null)
                {
                    return new PromptEntityResult(PromptStatus.OK, entity.ObjectId);
                }
                WriteMessage(found.Count == 0 ? "\nNothing selected." : "\n" + options.RejectMessage);
            }
        }

        public PromptSelectionResult GetSelection()
        {
            return GetSelection(null);
        }

        public PromptSelectionResult GetSelection(SelectionFilter filter)
        {
            while (true)
            {
                string line = ReadLine("\nSelect objects: ");
                if (line == null || line.Length == 0)
                {
                    return new PromptSelectionResult(line == null ? PromptStatus.Cancel : PromptStatus.Error, null);
                }
                if (line.Equals("all", StringComparison.OrdinalIgnoreCase))
                {
                    return SelectAll(filter);
                }
                string[] corners = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (corners.Length == 2 && TryParsePoint(corners[0], out Point3d first) && TryParsePoint(corners[1], out Point3d second))
                {
                    // Left to right is a window, right to left a crossing window.
                    return first.X <= second.X ? SelectWindow(first, second, filter) : SelectCrossingWindow(first, second, filter);
                }
                WriteMessage("\nInvalid selection.");
            }
        }

        public PromptSelectionResult SelectWindow(Point3d pt1, Point3d pt2)
        {
            return SelectWindow(pt1, pt2, null);
        }

        public PromptSelectionResult SelectWindow(Point3d pt1, Point3d pt2, SelectionFilter filter)
        {
            // Every entity of the current space is tested, while the host only finds entities
            // visible on screen.
            double x1 = Math.Min(pt1.X, pt2.X), y1 = Math.Min(pt1.Y, pt2.Y), x2 = Math.Max(pt1.X, pt2.X), y2 = Math.Max(pt1.Y, pt2.Y);
            return Select(e => Test(e, x => x.MinPoint.X >= x1 && x.MinPoint.Y >= y1 && x.MaxPoint.X <= x2 && x.MaxPoint.Y <= y2), filter);
        }

        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2)
        {
            return SelectCrossingWindow(pt1, pt2, null);
        }

        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2, SelectionFilter filter)
        {
            double x1 = Math.Min(pt1.X, pt2.X), y1 = Math.Min(pt1.Y, pt2.Y), x2 = Math.Max(pt1.X, pt2.X), y2 = Math.Max(pt1.Y, pt2.Y);
            return Select(e => Test(e, x => x.MinPoint.X <= x2 && x.MaxPoint.X >= x1 && x.MinPoint.Y <= y2 && x.MaxPoint.Y >= y1), filter);
        }

        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            // Only the current space is searched here; the host's SelectAll also takes entities of
            // other layouts.
            return Select(e => true, filter);
        }

        public PromptResult Drag(Jig jig)
        {
            bool moved = false;
            while (true)
            {
                var prompts = new JigPrompts(this);
                SamplerStatus status = jig.Sample(prompts);
                if (prompts.LastStatus == PromptStatus.None)
                {
                    return new PromptResult(moved ? PromptStatus.OK : PromptStatus.None);
                }
                if (prompts.LastStatus == PromptStatus.Cancel || status == SamplerStatus.Cancel)
                {
                    return new PromptResult(PromptStatus.Cancel);
                }
                // An answered point places the jig, also where it already stands (NoChange).
                if (status == SamplerStatus.OK)
                {
                    jig.Refresh();
                }
                moved = true;
            }
        }

        public ViewTableRecord GetCurrentView()
        {
            // Until SetCurrentView is called, the view spans the current space's drawing extents,
            // or a fixed 420 by 297 area when they are empty, instead of the view on screen.
            if (viewWidth <= 0 || viewHeight <= 0)
            {
                Database db = Document.Database;
                Point3d min = db.TileMode ? db.Extmin : db.Pextmin, max = db.TileMode ? db.Extmax : db.Pextmax;
                bool valid = max.X > min.X && max.Y > min.Y;
                viewWidth = valid ? max.X - min.X : 420;
                viewHeight = valid ? max.Y - min.Y : 297;
                viewCenter = valid ? new Point2d((min.X + max.X) / 2, (min.Y + max.Y) / 2) : new Point2d(210, 148.5);
            }
            return new ViewTableRecord { Width = viewWidth, Height = viewHeight, CenterPoint = viewCenter };
        }

        public void SetCurrentView(ViewTableRecord view)
        {
            viewWidth = view.Width;
            viewHeight = view.Height;
            viewCenter = view.CenterPoint;
        }

        /// <summary>
        /// Does nothing here; the host regenerates the drawing.
        /// </summary>
        public void Regen()
        {
        }

        /// <summary>
        /// Does nothing here; the host redraws the screen.
        /// </summary>
        public void UpdateScreen()
        {
        }

        public EditorUserInteraction StartUserInteraction(System.Windows.Window window)
        {
            // The window is ignored and nothing is hidden; the host hides it for the interaction.
            return new EditorUserInteraction();
        }

        private IEnumerable<Entity> SpaceEntities()
        {
            var space = (BlockTableRecord)Document.Database.CurrentSpaceId.GetObject(OpenMode.ForRead);
            foreach (ObjectId id in space)
            {
                if (!id.IsErased && id.GetObject(OpenMode.ForRead) is Entity entity)
                {
                    yield return entity;
                }
            }
        }

        private PromptSelectionResult Select(Func<Entity, bool> test, SelectionFilter filter)
        {
            List<ObjectId> ids = SpaceEntities().Where(e => test(e) && (filter == null || filter.Matches(e))).Select(e => e.ObjectId).ToList();
            return ids.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        // Entities without extents (an empty text, say) never match a point or a window.
        private static bool Test(Entity entity, Func<Extents3d, bool> test)
        {
            try
            {
                return test(entity.GeometricExtents);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static double Area(Entity entity)
        {
            Extents3d x = entity.GeometricExtents;
            return (x.MaxPoint.X - x.MinPoint.X) * (x.MaxPoint.Y - x.MinPoint.Y);
        }

        private static bool HandleMatches(ObjectId id, string text)
        {
            // A handle is hex as the host shows it, or decimal in brackets as ObjectId prints it.
            return string.Equals(id.Handle.ToString("X"), text.TrimStart('0'), StringComparison.OrdinalIgnoreCase) || id.ToString() == text;
        }
    }
}
