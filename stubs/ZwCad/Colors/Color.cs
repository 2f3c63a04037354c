// Stand-in of the CAD host's API (ZwSoft.ZwCAD.Colors), written from the plug-in's calls.
using Newtonsoft.Json;

namespace ZwSoft.ZwCAD.Colors
{
    public enum ColorMethod
    {
        ByLayer = 192,
        ByBlock = 193,
        ByColor = 194,
        ByAci = 195
    }

    public sealed class Color
    {
        // RGB of the colour indices 1-9; other indices show as white.
        private static readonly int[] aci = { 0xFFFFFF, 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF, 0x808080, 0xC0C0C0 };

        [JsonProperty]
        private ColorMethod method;

        [JsonProperty]
        private int rgb;

        private Color()
        {
        }

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            return new Color { method = ColorMethod.ByColor, rgb = red << 16 | green << 8 | blue };
        }

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            ColorMethod m = colorIndex == 256 ? ColorMethod.ByLayer : colorIndex == 0 ? ColorMethod.ByBlock : colorMethod;
            // Only indices 1-9 get their palette colour here and all others become white, whereas
            // the host maps all 255 colour indices.
            return new Color { method = m, rgb = colorIndex > 0 && colorIndex < aci.Length ? aci[colorIndex] : 0xFFFFFF };
        }

        public ColorMethod ColorMethod => method;

        public System.Drawing.Color ColorValue => System.Drawing.Color.FromArgb(rgb >> 16 & 255, rgb >> 8 & 255, rgb & 255);
    }
}
