// Stand-in of the CAD host's API (ZwSoft.ZwCAD.DatabaseServices), written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public struct ObjectId : IEquatable<ObjectId>
    {
        private readonly Database database;
        private readonly long handle;

        internal ObjectId(Database database, long handle)
        {
            this.database = handle == 0 ? null : database;
            this.handle = handle;
        }

        public static ObjectId Null => default;

        public bool IsNull => handle == 0;

        public bool IsErased => database?.Get(handle)?.IsErased == true;

        public Database Database => database;

        internal long Handle => handle;

        /// <summary>
        /// In this stub a fresh transaction is opened for every call, unlike the host, where this
        /// needs a transaction already started.
        /// </summary>
        public DBObject GetObject(OpenMode mode) => new Transaction(database).GetObject(this, mode);

        public bool Equals(ObjectId other) => handle == other.handle && database == other.database;

        public override bool Equals(object obj) => obj is ObjectId id && Equals(id);

        public override int GetHashCode() => handle.GetHashCode();

        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);

        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);

        public override string ToString() => "(" + handle + ")";
    }

    public abstract class DBObject : IDisposable
    {
        [JsonProperty]
        internal long Handle { get; private set; }

        [JsonProperty]
        private bool erased;

        public ObjectId ObjectId => new ObjectId(Database, Handle);

        public Database Database { get; private set; }

        public bool IsErased => erased;

        [JsonProperty]
        public ObjectId ExtensionDictionary { get; internal set; }

        internal virtual string DxfName => GetType().Name.ToUpperInvariant();

        internal void Bind(Database database, long handle)
        {
            Database = database;
            Handle = handle;
        }

        /// <summary>
        /// Does nothing in this stub, since open modes are not tracked; in the host it turns a
        /// read-open object into a write-open one.
        /// </summary>
        public void UpgradeOpen()
        {
        }

        public void Erase(bool erasing)
        {
            erased = erasing;
        }

        public void Dispose()
        {
        }
    }

    public class DBObjectCollection : Collection<DBObject>
    {
    }

    public class ObjectIdCollection : Collection<ObjectId>
    {
    }

    public struct Extents3d
    {
        private Point3d min, max;

        public Extents3d(Point3d min, Point3d max)
        {
            this.min = min;
            this.max = max;
        }

        public Point3d MinPoint => min;

        public Point3d MaxPoint => max;

        internal void AddPoint(Point3d p)
        {
            min = new Point3d(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z));
            max = new Point3d(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z));
        }

        public void AddExtents(Extents3d extents)
        {
            AddPoint(extents.min);
            AddPoint(extents.max);
        }

        // The new extents hold the eight transformed corners.
        public void TransformBy(Matrix3d transform)
        {
            var corners = new List<Point3d>();
            foreach (double x in new[] { min.X, max.X })
            {
                foreach (double y in new[] { min.Y, max.Y })
                {
                    foreach (double z in new[] { min.Z, max.Z })
                    {
                        corners.Add(new Point3d(x, y, z).TransformBy(transform));
                    }
                }
            }
            this = Of(corners);
        }

        internal static Extents3d Of(IEnumerable<Point3d> points)
        {
            Point3d first = points.First();
            var e = new Extents3d(first, first);
            foreach (Point3d p in points)
            {
                e.AddPoint(p);
            }
            return e;
        }

        public override string ToString() => "(" + min + "," + max + ")";
    }

    public struct Extents2d
    {
        private Point2d min, max;

        public Extents2d(double minX, double minY, double maxX, double maxY)
        {
            min = new Point2d(minX, minY);
            max = new Point2d(maxX, maxY);
        }

        public Point2d MinPoint => min;

        public Point2d MaxPoint => max;

        public override string ToString() => "(" + min + "," + max + ")";
    }

    // JSON of objects: ids are written through a map and read back as ids of one database;
    // members are the public settable properties and marked ones (fields of value types without those).
    internal static class DwgJson
    {
        private static readonly Resolver resolver = new Resolver();

        internal static JsonSerializerSettings Settings(Func<ObjectId, long> write, Database read) => new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ContractResolver = resolver,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            Formatting = Formatting.Indented,
            Converters = { new IdConverter(write, read) }
        };

        internal static T Copy<T>(T obj, Func<ObjectId, long> write, Database read) where T : DBObject
        {
            JsonSerializerSettings settings = Settings(write, read);
            return (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(obj, typeof(DBObject), settings), typeof(DBObject), settings);
        }

        private sealed class IdConverter : JsonConverter<ObjectId>
        {
            private readonly Func<ObjectId, long> write;
            private readonly Database read;

            internal IdConverter(Func<ObjectId, long> write, Database read)
            {
                this.write = write;
                this.read = read;
            }

            public override void WriteJson(JsonWriter writer, ObjectId value, JsonSerializer serializer)
            {
                writer.WriteValue(value.IsNull ? 0 : write(value));
            }

            public override ObjectId ReadJson(JsonReader reader, Type objectType, ObjectId existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                return new ObjectId(read, Convert.ToInt64(reader.Value));
            }
        }

        private sealed class Resolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                return typeof(DBObject).IsAssignableFrom(objectType) || objectType == typeof(AttributeCollection)
                    ? CreateObjectContract(objectType)
                    : base.CreateContract(objectType);
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                List<JsonProperty> settable = base.CreateProperties(type, memberSerialization).Where(p => p.HasMemberAttribute || p.Readable && p.Writable).ToList();
                if (settable.Count == 0 && type.IsValueType && type.Namespace != null && type.Namespace.StartsWith("ZwSoft"))
                {
                    return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Select(f =>
                    {
                        JsonProperty p = CreateProperty(f, memberSerialization);
                        p.Readable = p.Writable = true;
                        return p;
                    }).ToList();
                }
                return settable;
            }
        }
    }
}
