// Stand-in of the CAD host's API (ZwSoft.ZwCAD.DatabaseServices), written from the plug-in's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.GraphicsInterface;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    // Records are found by name (case-insensitive); erased records are skipped.
    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        [JsonProperty]
        internal List<ObjectId> Ids { get; private set; } = new List<ObjectId>();

        /// <summary>
        /// The host's Has can also report erased records, which this stub skips.
        /// </summary>
        public bool Has(string name) => !Find(name).IsNull;

        public ObjectId this[string name]
        {
            get
            {
                ObjectId id = Find(name);
                if (id.IsNull)
                {
                    // The host throws its own runtime exception with eKeyNotFound status here, not
                    // an ArgumentException.
                    throw new ArgumentException("eKeyNotFound: " + name);
                }
                return id;
            }
        }

        public ObjectId Add(SymbolTableRecord record)
        {
            // Names are not checked here; the host rejects a record whose name is already in the
            // table.
            ObjectId id = Database.AddObject(record);
            Ids.Add(id);
            return id;
        }

        internal ObjectId Find(string name) =>
            this.FirstOrDefault(id => string.Equals(((SymbolTableRecord)Database.Get(id.Handle)).Name, name, StringComparison.OrdinalIgnoreCase));

        public IEnumerator<ObjectId> GetEnumerator() => Ids.Where(id => !id.IsErased).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockTable : SymbolTable
    {
    }

    public class LayerTable : SymbolTable
    {
    }

    public class TextStyleTable : SymbolTable
    {
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public static string ModelSpace => "*Model_Space";

        public static string PaperSpace => "*Paper_Space";

        [JsonProperty]
        internal List<ObjectId> Ids { get; private set; } = new List<ObjectId>();

        [JsonProperty]
        public ObjectId LayoutId { get; internal set; }

        public bool IsLayout => !LayoutId.IsNull;

        [JsonProperty]
        public Point3d Origin { get; internal set; }

        public ObjectId AppendEntity(Entity entity)
        {
            ObjectId id = Database.AddObject(entity);
            Ids.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => Ids.Where(id => !id.IsErased).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal IEnumerable<Entity> Entities => this.Select(id => Database.Get(id.Handle)).OfType<Entity>();

        // Extents of the entities that have extents, through the transform; null when none has.
        internal Extents3d? Extents(Matrix3d transform)
        {
            Extents3d? all = null;
            foreach (Entity entity in Entities)
            {
                Extents3d? e = entity.Bounds;
                if (e != null)
                {
                    Extents3d x = e.Value;
                    x.TransformBy(transform);
                    all = Entity.Merge(all, x);
                }
            }
            return all;
        }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);

        public bool IsOff { get; set; }

        public bool IsFrozen { get; set; }

        public bool IsHidden { get; set; }

        public bool IsPlottable { get; set; } = true;
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        public FontDescriptor Font { get; set; }

        public string FileName { get; set; }
    }

    public struct DBDictionaryEntry
    {
        private string key;
        private ObjectId value;

        public DBDictionaryEntry(string key, ObjectId value)
        {
            this.key = key;
            this.value = value;
        }

        public string Key => key;

        public ObjectId Value => value;
    }

    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        [JsonProperty]
        private List<DBDictionaryEntry> entries = new List<DBDictionaryEntry>();

        public bool Contains(string key) => !Find(key).IsNull;

        public ObjectId GetAt(string key)
        {
            ObjectId id = Find(key);
            if (id.IsNull)
            {
                // The host throws its own runtime exception with eKeyNotFound status here, not an
                // ArgumentException.
                throw new ArgumentException("eKeyNotFound: " + key);
            }
            return id;
        }

        public ObjectId SetAt(string key, DBObject newValue)
        {
            ObjectId id = Database.AddObject(newValue);
            entries.RemoveAll(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
            entries.Add(new DBDictionaryEntry(key, id));
            return id;
        }

        private ObjectId Find(string key) => this.FirstOrDefault(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase)).Value;

        public IEnumerator<DBDictionaryEntry> GetEnumerator() => entries.Where(e => !e.Value.IsErased).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal class VisualStyle : DBObject
    {
    }

    public class ViewTableRecord : DBObject
    {
        public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;

        public Point3d Target { get; set; }

        public double ViewTwist { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public Point2d CenterPoint { get; set; }
    }

    public class Layout : PlotSettings
    {
        private Layout() : base(false)
        {
        }

        internal Layout(bool modelType) : base(modelType)
        {
        }

        public string LayoutName { get; set; }

        [JsonProperty]
        public ObjectId BlockTableRecordId { get; internal set; }
    }

    // Works on the working database; the current layout is kept per database.
    public sealed class LayoutManager
    {
        private readonly Database database;

        private LayoutManager(Database database)
        {
            this.database = database;
        }

        /// <summary>
        /// Each read builds a new manager for the working database, where the host hands out a
        /// single shared instance.
        /// </summary>
        public static LayoutManager Current => new LayoutManager(HostApplicationServices.WorkingDatabase);

        public string CurrentLayout
        {
            get => database.CurrentLayoutName;
            set
            {
                ObjectId id = GetLayoutId(value);
                if (id.IsNull)
                {
                    throw new ArgumentException("eInvalidInput: no layout " + value);
                }
                database.CurrentLayoutName = ((Layout)database.Get(id.Handle)).LayoutName;
            }
        }

        public ObjectId GetLayoutId(string name) => Find(database, name);

        internal static ObjectId Find(Database database, string name)
        {
            var layouts = (DBDictionary)database.Get(database.LayoutDictionaryId.Handle);
            return layouts != null && layouts.Contains(name) ? layouts.GetAt(name) : ObjectId.Null;
        }
    }

    public class TableStyle : DBObject
    {
        [JsonProperty]
        private Dictionary<int, double> textHeights = new Dictionary<int, double>();

        [JsonProperty]
        private Dictionary<int, CellAlignment> alignments = new Dictionary<int, CellAlignment>();

        [JsonProperty]
        private Dictionary<int, Color> gridColors = new Dictionary<int, Color>();

        [JsonProperty]
        private Dictionary<int, LineWeight> gridLineWeights = new Dictionary<int, LineWeight>();

        [JsonProperty]
        private Dictionary<string, double> margins = new Dictionary<string, double>();

        public void SetTextHeight(double height, int rowTypes) => Set(textHeights, height, rowTypes);

        public void SetAlignment(CellAlignment alignment, int rowTypes) => Set(alignments, alignment, rowTypes);

        /// <summary>
        /// gridLineTypes is ignored, so one color is kept per row type for all grid lines; the host
        /// sets it for the given lines only.
        /// </summary>
        public void SetGridColor(Color color, int gridLineTypes, int rowTypes) => Set(gridColors, color, rowTypes);

        /// <summary>
        /// gridLineTypes is ignored here, as in SetGridColor.
        /// </summary>
        public void SetGridLineWeight(LineWeight lineWeight, int gridLineTypes, int rowTypes) => Set(gridLineWeights, lineWeight, rowTypes);

        public void SetMargin(CellMargins margin, double value, string cellStyle) => margins[cellStyle.ToUpperInvariant() + ":" + margin] = value;

        internal double? TextHeight(int rowType) => textHeights.TryGetValue(rowType, out double v) ? v : (double?)null;

        internal CellAlignment? Alignment(int rowType) => alignments.TryGetValue(rowType, out CellAlignment v) ? v : (CellAlignment?)null;

        internal double Margin(CellMargins margin, string cellStyle) => margins.TryGetValue(cellStyle.ToUpperInvariant() + ":" + margin, out double v) ? v : 0.06;

        // Row types are bits: data 1, header 2, title 4.
        private static void Set<T>(Dictionary<int, T> values, T value, int rowTypes)
        {
            foreach (int bit in new[] { 1, 2, 4 })
            {
                if ((rowTypes & bit) != 0)
                {
                    values[bit] = value;
                }
            }
        }
    }
}
