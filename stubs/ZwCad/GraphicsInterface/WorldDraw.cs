// Stand-in of the CAD host's API (ZwSoft.ZwCAD.GraphicsInterface), written from the plug-in's calls.
using System;
using System.Collections.Generic;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.GraphicsInterface
{
    public class WorldDraw
    {
        public WorldGeometry Geometry { get; } = new WorldGeometry();
    }

    // Records what a jig draws: one line per call.
    public class WorldGeometry
    {
        internal readonly List<string> Calls = new List<string>();

        public bool Draw(Entity entity)
        {
            Calls.Add("Draw " + entity.GetType().Name);
            return true;
        }

        public bool Polyline(Point3dCollection points, Vector3d normal, IntPtr subEntityMarkers)
        {
            var text = new List<string>();
            foreach (Point3d p in points)
            {
                text.Add(p.X + "," + p.Y);
            }
            Calls.Add("Polyline " + string.Join(" ", text));
            return true;
        }

        public bool Text(Point3d position, Vector3d normal, Vector3d direction, double height, double widthFactor, double oblique, string message)
        {
            Calls.Add("Text " + position.X + "," + position.Y + " " + height + " " + message);
            return true;
        }
    }

    public struct FontDescriptor
    {
        public FontDescriptor(string typeFace, bool bold, bool italic, int characterSet, int pitchAndFamily)
        {
            TypeFace = typeFace;
            Bold = bold;
            Italic = italic;
            CharacterSet = characterSet;
            PitchAndFamily = pitchAndFamily;
        }

        public string TypeFace { get; set; }

        public bool Bold { get; set; }

        public bool Italic { get; set; }

        public int CharacterSet { get; set; }

        public int PitchAndFamily { get; set; }
    }
}
