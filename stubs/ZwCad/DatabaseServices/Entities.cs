// Stand-in of the CAD host's API (ZwSoft.ZwCAD.DatabaseServices), written from the plug-in's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public enum AttachmentPoint
    {
        TopLeft = 1,
        TopCenter = 2,
        TopRight = 3,
        MiddleLeft = 4,
        MiddleCenter = 5,
        MiddleRight = 6,
        BottomLeft = 7,
        BottomCenter = 8,
        BottomRight = 9
    }

    public enum TextHorizontalMode
    {
        TextLeft = 0,
        TextRight = 2,
        TextMid = 4
    }

    public enum TextVerticalMode
    {
        TextBase = 0,
        TextBottom = 1,
        TextVerticalMid = 2,
        TextTop = 3
    }

    public abstract class Entity : DBObject
    {
        public bool Visible { get; set; } = true;

        public string Layer { get; set; } = "0";

        public ObjectId LayerId => Database == null ? ObjectId.Null : ((LayerTable)Database.Get(Database.LayerTableId.Handle)).Find(Layer);

        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByLayer, 256);

        public int ColorIndex
        {
            set => Color = Color.FromColorIndex(ColorMethod.ByAci, (short)value);
        }

        public virtual Extents3d GeometricExtents => throw new InvalidOperationException("eInvalidExtents");

        public Extents3d? Bounds
        {
            get
            {
                try
                {
                    return GeometricExtents;
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }
        }

        public virtual void Explode(DBObjectCollection entitySet)
        {
            throw new InvalidOperationException("eNotApplicable");
        }

        internal abstract void TransformBy(Matrix3d transform);

        internal static Extents3d? Merge(Extents3d? all, Extents3d e)
        {
            if (all != null)
            {
                e.AddExtents(all.Value);
            }
            return e;
        }

        internal static string StyleName(ObjectId styleId) => (styleId.Database?.Get(styleId.Handle) as TextStyleTableRecord)?.Name ?? "Standard";

        // Length of the unit X vector through the transform (uniform scale assumed).
        internal static double ScaleOf(Matrix3d transform) => Vector3d.XAxis.TransformBy(transform).Length;

        internal static double AngleOf(double angle, Matrix3d transform)
        {
            Vector3d v = new Vector3d(Math.Cos(angle), Math.Sin(angle), 0).TransformBy(transform);
            return Math.Atan2(v.Y, v.X);
        }

        // Box of width x height at the anchor, offset by the fractions, turned by the rotation.
        internal static Extents3d TextBox(Point3d anchor, double width, double height, double fx, double fy, double rotation)
        {
            Matrix3d turn = Matrix3d.Rotation(rotation, Vector3d.ZAxis, anchor);
            double x0 = anchor.X - fx * width, y0 = anchor.Y - fy * height;
            return Extents3d.Of(new[] { (x0, y0), (x0 + width, y0), (x0, y0 + height), (x0 + width, y0 + height) }
                .Select(p => new Point3d(p.Item1, p.Item2, anchor.Z).TransformBy(turn)));
        }
    }

    public class Line : Entity
    {
        public Line()
        {
        }

        public Line(Point3d pointer1, Point3d pointer2)
        {
            StartPoint = pointer1;
            EndPoint = pointer2;
        }

        public Point3d StartPoint { get; set; }

        public Point3d EndPoint { get; set; }

        public double Length => StartPoint.DistanceTo(EndPoint);

        internal override string DxfName => "LINE";

        public override Extents3d GeometricExtents => Extents3d.Of(new[] { StartPoint, EndPoint });

        internal override void TransformBy(Matrix3d transform)
        {
            StartPoint = StartPoint.TransformBy(transform);
            EndPoint = EndPoint.TransformBy(transform);
        }
    }

    public class Polyline : Entity
    {
        [JsonProperty]
        private List<Point2d> points = new List<Point2d>();

        [JsonProperty]
        private List<double> bulges = new List<double>();

        public bool Closed { get; set; }

        public int NumberOfVertices => points.Count;

        /// <summary>
        /// The start and end widths are ignored in this stub, which keeps only points and bulges,
        /// unlike the host, which stores a width pair for each vertex.
        /// </summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            points.Insert(index, pt);
            bulges.Insert(index, bulge);
        }

        public Point3d GetPoint3dAt(int index) => new Point3d(points[index].X, points[index].Y, 0);

        public Point2d GetPoint2dAt(int index) => points[index];

        public double GetBulgeAt(int index) => bulges[index];

        // Straight segments by their chord, arc segments (bulge = tan(angle / 4)) by their arc.
        public double Length
        {
            get
            {
                double length = 0;
                int segments = Closed ? points.Count : points.Count - 1;
                for (int i = 0; i < segments; i++)
                {
                    double chord = (points[(i + 1) % points.Count] - points[i]).Length;
                    double angle = 4 * Math.Atan(Math.Abs(bulges[i]));
                    length += angle == 0 ? chord : chord * angle / (2 * Math.Sin(angle / 2));
                }
                return length;
            }
        }

        internal override string DxfName => "LWPOLYLINE";

        public override Extents3d GeometricExtents => points.Count == 0
            ? base.GeometricExtents
            : Extents3d.Of(Enumerable.Range(0, points.Count).Select(GetPoint3dAt));

        internal override void TransformBy(Matrix3d transform)
        {
            points = Enumerable.Range(0, points.Count).Select(i => GetPoint3dAt(i).TransformBy(transform)).Select(p => new Point2d(p.X, p.Y)).ToList();
        }
    }

    public class DBText : Entity
    {
        public string TextString { get; set; } = "";

        public double Height { get; set; } = 2.5;

        public double Rotation { get; set; }

        public double WidthFactor { get; set; } = 1.0;

        public ObjectId TextStyleId { get; set; }

        public string TextStyleName => StyleName(TextStyleId);

        public TextHorizontalMode HorizontalMode { get; set; }

        public TextVerticalMode VerticalMode { get; set; }

        public Point3d AlignmentPoint { get; set; }

        public Point3d Position { get; set; }

        internal override string DxfName => "TEXT";

        // Width is height x characters x width factor; left-baseline text hangs on Position,
        // other modes on AlignmentPoint.
        public override Extents3d GeometricExtents
        {
            get
            {
                bool aligned = HorizontalMode != TextHorizontalMode.TextLeft || VerticalMode != TextVerticalMode.TextBase;
                double fx = HorizontalMode == TextHorizontalMode.TextRight ? 1 : HorizontalMode == TextHorizontalMode.TextLeft ? 0 : 0.5;
                double fy = VerticalMode == TextVerticalMode.TextTop ? 1 : VerticalMode == TextVerticalMode.TextVerticalMid ? 0.5 : 0;
                // No font is read in this stub, so the box only approximates the host's extents,
                // which come from the shapes of the text style's glyphs.
                return TextBox(aligned ? AlignmentPoint : Position, Height * WidthFactor * (TextString ?? "").Length, Height, fx, fy, Rotation);
            }
        }

        internal override void TransformBy(Matrix3d transform)
        {
            Position = Position.TransformBy(transform);
            AlignmentPoint = AlignmentPoint.TransformBy(transform);
            Height *= ScaleOf(transform);
            Rotation = AngleOf(Rotation, transform);
        }
    }

    public class AttributeReference : DBText
    {
        public string Tag { get; set; }

        internal override string DxfName => "ATTRIB";
    }

    public class MText : Entity
    {
        public string Contents { get; set; } = "";

        /// <summary>
        /// Only the \P paragraph code is turned into a line break here; the host's Text also strips
        /// the other MText formatting codes.
        /// </summary>
        public string Text => (Contents ?? "").Replace("\\P", "\n");

        public double TextHeight { get; set; } = 2.5;

        public ObjectId TextStyleId { get; set; }

        public string TextStyleName => StyleName(TextStyleId);

        public AttachmentPoint Attachment { get; set; } = AttachmentPoint.TopLeft;

        public Point3d Location { get; set; }

        internal override string DxfName => "MTEXT";

        // Lines of height x characters, 5/3 of the height apart.
        public override Extents3d GeometricExtents
        {
            get
            {
                string[] lines = Text.Split('\n');
                // In this stub the width is the longest line's character count times the height,
                // with no wrapping; the host lays the text out with its font and its wrap width.
                double width = TextHeight * lines.Max(l => l.Length);
                double height = TextHeight * (1 + (lines.Length - 1) * 5.0 / 3);
                int a = (int)Attachment - 1;
                return TextBox(Location, width, height, a % 3 * 0.5, 1 - a / 3 * 0.5, 0);
            }
        }

        internal override void TransformBy(Matrix3d transform)
        {
            Location = Location.TransformBy(transform);
            TextHeight *= ScaleOf(transform);
        }
    }

    public class Viewport : Entity
    {
        [JsonProperty]
        private List<ObjectId> frozenLayers = new List<ObjectId>();

        public Point3d CenterPoint { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        internal override string DxfName => "VIEWPORT";

        public ObjectIdCollection GetFrozenLayers()
        {
            var ids = new ObjectIdCollection();
            frozenLayers.ForEach(ids.Add);
            return ids;
        }

        public override Extents3d GeometricExtents => TextBox(CenterPoint, Width, Height, 0.5, 0.5, 0);

        internal override void TransformBy(Matrix3d transform)
        {
            CenterPoint = CenterPoint.TransformBy(transform);
            Width *= ScaleOf(transform);
            Height *= ScaleOf(transform);
        }
    }

    public class AttributeCollection : IEnumerable<ObjectId>
    {
        [JsonProperty]
        private List<ObjectId> ids = new List<ObjectId>();

        internal BlockReference Owner { get; set; }

        public int Count => ids.Count;

        /// <summary>
        /// Here the attribute is put straight into the owner's database, without a transaction; in
        /// the host the reference must already be in a database, and the new attribute also goes
        /// through AddNewlyCreatedDBObject.
        /// </summary>
        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            ObjectId id = Owner.Database.AddObject(attribute);
            ids.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => ids.Where(id => !id.IsErased).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockReference : Entity
    {
        [JsonProperty]
        private AttributeCollection attributes = new AttributeCollection();

        private BlockReference()
        {
        }

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            BlockTableRecord = blockTableRecord;
        }

        public Point3d Position { get; set; }

        public double Rotation { get; set; }

        public Scale3d ScaleFactors { get; set; } = new Scale3d(1);

        [JsonProperty]
        public ObjectId BlockTableRecord { get; private set; }

        public AttributeCollection AttributeCollection
        {
            get
            {
                attributes.Owner = this;
                return attributes;
            }
        }

        private DatabaseServices.BlockTableRecord Block => BlockTableRecord.Database?.Get(BlockTableRecord.Handle) as DatabaseServices.BlockTableRecord;

        public Matrix3d BlockTransform =>
            Matrix3d.Displacement(Position - Point3d.Origin)
            * Matrix3d.Rotation(Rotation, Vector3d.ZAxis, Point3d.Origin)
            * Matrix3d.Scaling(ScaleFactors, Point3d.Origin)
            * Matrix3d.Displacement(Point3d.Origin - (Block?.Origin ?? Point3d.Origin));

        public Matrix3d CompoundObjectTransform => BlockTransform;

        internal override string DxfName => "INSERT";

        // The block's entities through BlockTransform, plus the attributes.
        public override Extents3d GeometricExtents
        {
            get
            {
                Extents3d? all = Block?.Extents(BlockTransform);
                foreach (ObjectId id in AttributeCollection)
                {
                    Extents3d? e = (id.Database.Get(id.Handle) as Entity)?.Bounds;
                    if (e != null)
                    {
                        all = Merge(all, e.Value);
                    }
                }
                return all ?? base.GeometricExtents;
            }
        }

        // Transformed copies of the block's entities, not in any database.
        public override void Explode(DBObjectCollection entitySet)
        {
            Matrix3d transform = BlockTransform;
            foreach (Entity entity in Block?.Entities ?? Enumerable.Empty<Entity>())
            {
                Entity copy = DwgJson.Copy(entity, id => id.Handle, entity.Database);
                copy.Bind(null, 0);
                copy.TransformBy(transform);
                entitySet.Add(copy);
            }
        }

        internal override void TransformBy(Matrix3d transform)
        {
            double k = ScaleOf(transform);
            Position = Position.TransformBy(transform);
            Rotation = AngleOf(Rotation, transform);
            ScaleFactors = new Scale3d(ScaleFactors.X * k, ScaleFactors.Y * k, ScaleFactors.Z * k);
        }
    }
}
