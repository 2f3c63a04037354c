/*
 * Builds drawings through the host API for the tests. New adds a document and makes it the active
 * one, and Add, Lines and Block then write into the working database. Each of these opens its own
 * transaction and commits it before returning, so the entities are stored once the call ends.
 * Rectangle only makes a polyline in memory; it reaches a drawing through Add or as one of Block's
 * entities.
 */
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace EplotPlugin.Tests
{
    /// <summary>
    /// Makes stand-in drawings for the tests: a new active document and entities in model space.
    /// </summary>
    internal static class Drawing
    {
        public static Document New()
        {
            Document doc = Application.DocumentManager.Add("");
            Application.DocumentManager.MdiActiveDocument = doc;
            return doc;
        }

        /// <summary>
        /// A null spaceId (the default) picks the database's current space. AddNewlyCreatedDBObject
        /// follows AppendEntity so the transaction takes in the new entity, and the returned id is
        /// the one AppendEntity gave.
        /// </summary>
        public static ObjectId Add(Entity entity, ObjectId spaceId = default)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(spaceId.IsNull ? db.CurrentSpaceId : spaceId, OpenMode.ForWrite);
                ObjectId id = space.AppendEntity(entity);
                tr.AddNewlyCreatedDBObject(entity, true);
                tr.Commit();
                return id;
            }
        }

        /// <summary>
        /// Corners run counter-clockwise from (x, y) and Closed adds the edge back to the start, so
        /// Rectangle(0, 0, 420, 297) outlines (0,0) to (420,297).
        /// </summary>
        public static Polyline Rectangle(double x, double y, double width, double height)
        {
            var polyline = new Polyline { Closed = true };
            polyline.AddVertexAt(0, new Point2d(x, y), 0, 0, 0);
            polyline.AddVertexAt(1, new Point2d(x + width, y), 0, 0, 0);
            polyline.AddVertexAt(2, new Point2d(x + width, y + height), 0, 0, 0);
            polyline.AddVertexAt(3, new Point2d(x, y + height), 0, 0, 0);
            return polyline;
        }

        /// <summary>
        /// Gives the same outline as Rectangle, but as four Line entities, each added in its own
        /// transaction.
        /// </summary>
        public static void Lines(double x, double y, double width, double height)
        {
            Add(new Line(new Point3d(x, y, 0), new Point3d(x + width, y, 0)));
            Add(new Line(new Point3d(x + width, y, 0), new Point3d(x + width, y + height, 0)));
            Add(new Line(new Point3d(x + width, y + height, 0), new Point3d(x, y + height, 0)));
            Add(new Line(new Point3d(x, y + height, 0), new Point3d(x, y, 0)));
        }

        /// <summary>
        /// The entities belong to the new block definition only; place it with a BlockReference on
        /// the returned id.
        /// </summary>
        public static ObjectId Block(string name, params Entity[] entities)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var table = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                var block = new BlockTableRecord { Name = name };
                ObjectId id = table.Add(block);
                tr.AddNewlyCreatedDBObject(block, true);
                foreach (Entity entity in entities)
                {
                    block.AppendEntity(entity);
                    tr.AddNewlyCreatedDBObject(entity, true);
                }
                tr.Commit();
                return id;
            }
        }
    }
}
