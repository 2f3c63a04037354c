// Stand-in of the CAD host's API (ZwSoft.ZwCAD.DatabaseServices), written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1
    }

    public enum DuplicateRecordCloning
    {
        Ignore = 1
    }

    public enum DwgVersion
    {
        AC1024 = 29
    }

    public enum FileOpenMode
    {
        OpenForReadAndAllShare = 3
    }

    public static class HostApplicationServices
    {
        private static Database workingDatabase;

        public static Database WorkingDatabase
        {
            get => workingDatabase ?? (workingDatabase = new Database(true, true));
            set => workingDatabase = value;
        }
    }

    public sealed class IdMapping
    {
        internal readonly Dictionary<ObjectId, ObjectId> Map = new Dictionary<ObjectId, ObjectId>();
    }

    // In-memory drawing: objects keyed by handle; files are JSON of the objects.
    public sealed class Database : IDisposable
    {
        private readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();

        [JsonProperty]
        private long nextHandle = 1;

        public Database() : this(true, false)
        {
        }

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            if (buildDefaultDrawing)
            {
                BuildDefaultDrawing();
            }
        }

        internal string FileName { get; set; }

        [JsonProperty]
        private List<DBObject> Objects
        {
            get => objects.Values.OrderBy(o => o.Handle).ToList();
            set
            {
                objects.Clear();
                foreach (DBObject o in value)
                {
                    Attach(o, o.Handle);
                }
            }
        }

        [JsonProperty]
        public ObjectId BlockTableId { get; private set; }

        [JsonProperty]
        public ObjectId LayerTableId { get; private set; }

        [JsonProperty]
        public ObjectId TextStyleTableId { get; private set; }

        [JsonProperty]
        public ObjectId TableStyleDictionaryId { get; private set; }

        [JsonProperty]
        public ObjectId VisualStyleDictionaryId { get; private set; }

        [JsonProperty]
        public ObjectId PlotSettingsDictionaryId { get; private set; }

        [JsonProperty]
        internal ObjectId LayoutDictionaryId { get; private set; }

        [JsonProperty]
        internal string CurrentLayoutName { get; set; } = "Model";

        public ObjectId Clayer { get; set; }

        public bool TileMode => string.Equals(CurrentLayoutName, "Model", StringComparison.OrdinalIgnoreCase);

        public ObjectId CurrentSpaceId => TileMode ? ModelSpaceId : ((Layout)Get(LayoutManager.Find(this, CurrentLayoutName).Handle)).BlockTableRecordId;

        internal ObjectId ModelSpaceId => ((BlockTable)Get(BlockTableId.Handle)).Find(BlockTableRecord.ModelSpace);

        public TransactionManager TransactionManager => new TransactionManager(this);

        public Point3d Extmin => SpaceExtents(BlockTableRecord.ModelSpace).MinPoint;

        public Point3d Extmax => SpaceExtents(BlockTableRecord.ModelSpace).MaxPoint;

        public Point3d Pextmin => SpaceExtents(BlockTableRecord.PaperSpace).MinPoint;

        public Point3d Pextmax => SpaceExtents(BlockTableRecord.PaperSpace).MaxPoint;

        internal DBObject Get(long handle) => objects.TryGetValue(handle, out DBObject o) ? o : null;

        internal ObjectId AddObject(DBObject obj)
        {
            if (obj.Database != this || obj.Handle == 0)
            {
                Attach(obj, nextHandle);
            }
            return obj.ObjectId;
        }

        private void Attach(DBObject obj, long handle)
        {
            obj.Bind(this, handle);
            objects[handle] = obj;
            nextHandle = Math.Max(nextHandle, handle + 1);
        }

        private void BuildDefaultDrawing()
        {
            var blocks = new BlockTable();
            BlockTableId = AddObject(blocks);
            var layers = new LayerTable();
            LayerTableId = AddObject(layers);
            Clayer = layers.Add(new LayerTableRecord { Name = "0", Color = Color.FromColorIndex(ColorMethod.ByAci, 7) });
            var styles = new TextStyleTable();
            TextStyleTableId = AddObject(styles);
            styles.Add(new TextStyleTableRecord { Name = "Standard", FileName = "txt.shx" });
            var tableStyles = new DBDictionary();
            TableStyleDictionaryId = AddObject(tableStyles);
            tableStyles.SetAt("Standard", new TableStyle());
            var visualStyles = new DBDictionary();
            VisualStyleDictionaryId = AddObject(visualStyles);
            foreach (string name in new[] { "2dWireframe", "Conceptual", "Hidden", "Realistic", "Shaded" })
            {
                visualStyles.SetAt(name, new VisualStyle());
            }
            PlotSettingsDictionaryId = AddObject(new DBDictionary());
            var layouts = new DBDictionary();
            LayoutDictionaryId = AddObject(layouts);
            foreach ((string block, string layoutName) in new[] { (BlockTableRecord.ModelSpace, "Model"), (BlockTableRecord.PaperSpace, "Layout1") })
            {
                var record = new BlockTableRecord { Name = block };
                blocks.Add(record);
                var layout = new Layout(layoutName == "Model") { LayoutName = layoutName, BlockTableRecordId = record.ObjectId };
                record.LayoutId = layouts.SetAt(layoutName, layout);
            }
        }

        private Extents3d SpaceExtents(string space)
        {
            var blocks = (BlockTable)Get(BlockTableId.Handle);
            Extents3d? all = blocks == null || !blocks.Has(space) ? null : ((BlockTableRecord)Get(blocks[space].Handle)).Extents(Matrix3d.Identity);
            return all ?? new Extents3d(new Point3d(1e20, 1e20, 1e20), new Point3d(-1e20, -1e20, -1e20));
        }

        /// <summary>
        /// The open mode, code-page flag and password are ignored in this stub, and the file is
        /// read as this stub's JSON of objects rather than as a DWG file, unlike the host.
        /// </summary>
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            ReadDwgFile(fileName, FileShare.Read, allowCPConversion, password);
        }

        /// <summary>
        /// The share mode is ignored here; the whole file is read at once and every current object
        /// is dropped before the JSON is loaded.
        /// </summary>
        public void ReadDwgFile(string fileName, FileShare shareMode, bool allowCPConversion, string password)
        {
            string json = File.ReadAllText(Application.Local(fileName));
            objects.Clear();
            nextHandle = 1;
            JsonConvert.PopulateObject(json, this, DwgJson.Settings(id => id.Handle, this));
            FileName = fileName;
        }

        /// <summary>
        /// Does nothing in this stub because ReadDwgFile has already read everything; the host
        /// reads in any objects still on disk and closes the file.
        /// </summary>
        public void CloseInput(bool closeFile)
        {
        }

        // Saving over a drawing keeps the old one as <name>.bak, as the host does.
        public void SaveAs(string fileName, DwgVersion version)
        {
            string path = Application.Local(fileName);
            if (File.Exists(path))
            {
                File.Copy(path, Path.ChangeExtension(path, ".bak"), true);
            }
            // The version argument is ignored here: the same JSON is written whatever DwgVersion
            // is passed, where the host writes that DWG format.
            File.WriteAllText(path, JsonConvert.SerializeObject(this, DwgJson.Settings(id => id.Handle, this)));
            FileName = fileName;
        }

        // Copies the source model space into a block definition of this name (redefined if it exists).
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            // preserveSourceDatabase is ignored in this stub, so the source database stays usable
            // either way; in the host, passing false lets it take objects out of the source.
            var blocks = (BlockTable)Get(BlockTableId.Handle);
            ObjectId id = blocks.Find(blockName);
            if (id.IsNull)
            {
                id = blocks.Add(new BlockTableRecord { Name = blockName });
            }
            var record = (BlockTableRecord)Get(id.Handle);
            record.Ids.Clear();
            var mapping = new IdMapping();
            foreach (ObjectId entityId in (BlockTableRecord)dataBase.Get(dataBase.ModelSpaceId.Handle))
            {
                record.Ids.Add(CloneIn(entityId, mapping));
            }
            return id;
        }

        // Clones the objects into the owner's database; entities are appended to the owner block.
        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation)
        {
            Database target = id.Database;
            var owner = target.Get(id.Handle) as BlockTableRecord;
            foreach (ObjectId source in identifiers)
            {
                // The objects are cloned out of the database this is called on.
                if (source.Database != this)
                {
                    throw new InvalidOperationException("eWrongDatabase");
                }
                ObjectId copy = target.CloneIn(source, mapping);
                if (owner != null && target.Get(copy.Handle) is Entity && !owner.Ids.Contains(copy))
                {
                    owner.Ids.Add(copy);
                }
            }
        }

        // Named records (layers, text styles, blocks) already in this database are reused.
        internal ObjectId CloneIn(ObjectId source, IdMapping mapping)
        {
            if (source.IsNull || source.Database == null)
            {
                return ObjectId.Null;
            }
            if (mapping.Map.TryGetValue(source, out ObjectId done))
            {
                return done;
            }
            DBObject original = source.Database.Get(source.Handle);
            if (original == null)
            {
                return ObjectId.Null;
            }
            SymbolTable table = null;
            if (original is SymbolTableRecord record)
            {
                table = (SymbolTable)Get((record is LayerTableRecord ? LayerTableId : record is TextStyleTableRecord ? TextStyleTableId : BlockTableId).Handle);
                ObjectId existing = table.Find(record.Name);
                if (!existing.IsNull)
                {
                    mapping.Map[source] = existing;
                    return existing;
                }
            }
            var id = new ObjectId(this, nextHandle++);
            mapping.Map[source] = id;
            DBObject copy = DwgJson.Copy(original, s => CloneIn(s, mapping).Handle, this);
            Attach(copy, id.Handle);
            table?.Ids.Add(id);
            if (original is Entity entity)
            {
                CloneIn(entity.LayerId, mapping);
            }
            return id;
        }

        public void Dispose()
        {
        }
    }

    public sealed class TransactionManager
    {
        private readonly Database database;

        internal TransactionManager(Database database)
        {
            this.database = database;
        }

        public Transaction StartTransaction() => new Transaction(database);
    }

    // Hands out the live objects; nothing is rolled back.
    public class Transaction : IDisposable
    {
        private readonly Database database;

        internal Transaction(Database database)
        {
            this.database = database;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);

        /// <summary>
        /// Neither the open mode nor forceOpenOnLockedLayer is tracked here: the live object is
        /// returned, and changing one opened ForRead raises none of the host's eNotOpenForWrite
        /// errors.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            DBObject obj = id.IsNull ? null : id.Database.Get(id.Handle);
            if (obj == null)
            {
                throw new InvalidOperationException("eNullObjectId");
            }
            if (obj.IsErased && !openErased)
            {
                throw new InvalidOperationException("eWasErased");
            }
            return obj;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            // In this stub an object in no database gets a handle here; in the host it must
            // already be appended to an owner, and this call only hands it to the transaction.
            if (add && obj.Database == null)
            {
                database.AddObject(obj);
            }
        }

        public void Commit()
        {
        }

        /// <summary>
        /// Does nothing here, so changes stay even without Commit, unlike the host, which aborts an
        /// uncommitted transaction on Dispose and undoes its changes.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
