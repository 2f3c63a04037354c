// Stand-in of the CAD host's API (ZwSoft.ZwCAD.GraphicsInterface), written from the plug-in's calls.
using System;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.GraphicsInterface
{
    public class WorldDraw
    {
        public WorldGeometry Geometry { get; } = new WorldGeometry();
    }

    // There is no screen here: what a jig draws is accepted and not shown.
    public class WorldGeometry
    {
        public bool Draw(Entity entity)
        {
            return true;
        }

        public bool Polyline(Point3dCollection points, Vector3d normal, IntPtr subEntityMarkers)
        {
            return true;
        }

        public bool Text(Point3d position, Vector3d normal, Vector3d direction, double height, double widthFactor, double oblique, string message)
        {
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
