// Stand-in of the CAD host's API (ZwSoft.ZwCAD.Windows), written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZwSoft.ZwCAD.Windows
{
    [Flags]
    public enum PaletteSetStyles
    {
        ShowAutoHideButton = 2,
        ShowCloseButton = 8,
        Snappable = 32
    }

    [Flags]
    public enum DockSides
    {
        None = 0,
        Left = 0x2000,
        Right = 0x4000
    }

    public class PaletteSet
    {
        internal readonly List<KeyValuePair<string, Control>> Palettes = new List<KeyValuePair<string, Control>>();

        public PaletteSet(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public PaletteSetStyles Style { get; set; }

        public bool KeepFocus { get; set; }

        public DockSides DockEnabled { get; set; }

        public DockSides Dock { get; set; }

        /// <summary>
        /// Here Visible only stores the flag; the host's palette set shows or hides its window when
        /// it is set.
        /// </summary>
        public bool Visible { get; set; }

        public Size Size { get; set; }

        public void Add(string name, Control control)
        {
            Palettes.Add(new KeyValuePair<string, Control>(name, control));
        }
    }
}
