// Stand-in for the CAD host's colour library: a colour value, a converter from its text forms and
// the COM colour object that the property palette hands as a colour property's value.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByLayer = 0xC0,
        ByBlock = 0xC1,
        ByColor = 0xC2,
        ByAci = 0xC3,
    }

    public sealed class Color
    {
        private Color()
        {
        }

        public ColorMethod ColorMethod { get; private set; }
        public byte Red { get; private set; }
        public byte Green { get; private set; }
        public byte Blue { get; private set; }
        public short ColorIndex { get; private set; }
        public bool HasColorName { get; private set; }
        public string ColorName { get; private set; }
        public string BookName { get; private set; }

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            return new Color { ColorMethod = ColorMethod.ByColor, Red = red, Green = green, Blue = blue };
        }

        /// <summary>
        /// A colour by index: ByAci 1 to 255, ByLayer (256) or ByBlock (0).
        /// </summary>
        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            return new Color { ColorMethod = colorMethod, ColorIndex = colorIndex };
        }

        /// <summary>
        /// Only the names are stored, so Red, Green, Blue and ColorIndex all stay 0; the host's
        /// FromNames takes the RGB values of that colour book entry.
        /// </summary>
        public static Color FromNames(string colorName, string bookName)
        {
            return new Color { ColorMethod = ColorMethod.ByColor, HasColorName = true, ColorName = colorName, BookName = bookName };
        }

        public override string ToString()
        {
            if (HasColorName)
                return ColorName;
            switch (ColorMethod)
            {
                case ColorMethod.ByColor:
                    return Red + "," + Green + "," + Blue;
                case ColorMethod.ByLayer:
                    return "BYLAYER";
                case ColorMethod.ByBlock:
                    return "BYBLOCK";
                default:
                    return ColorIndex.ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>
    /// Reads the colour texts a user types: an index 1 to 255, "r,g,b", BYLAYER or BYBLOCK.
    /// </summary>
    public class ColorConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = ((string)value).Trim();
            if (string.Equals(text, "BYLAYER", StringComparison.OrdinalIgnoreCase))
                return Color.FromColorIndex(ColorMethod.ByLayer, 256);
            if (string.Equals(text, "BYBLOCK", StringComparison.OrdinalIgnoreCase))
                return Color.FromColorIndex(ColorMethod.ByBlock, 0);
            if (short.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out short index) && index >= 1 && index <= 255)
                return Color.FromColorIndex(ColorMethod.ByAci, index);
            string[] parts = text.Split(',');
            byte[] rgb = new byte[3];
            if (parts.Length == 3 && parts.Select((p, i) => byte.TryParse(p.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out rgb[i])).All(ok => ok))
                return Color.FromRgb(rgb[0], rgb[1], rgb[2]);
            throw new ArgumentException("Not a colour: " + text);
        }
    }
}

namespace Autodesk.AutoCAD.Interop.Common
{
    /// <summary>
    /// The host's COM colour object; Information.TypeName reports it by this interface name.
    /// </summary>
    public class IAcadAcCmColor
    {
        /// <summary>
        /// Red, Green and Blue can each be set here; on the host's COM interface they are read-only
        /// and change only through SetRGB.
        /// </summary>
        public Colors.ColorMethod ColorMethod { get; set; }
        public short ColorIndex { get; set; }
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
    }
}
