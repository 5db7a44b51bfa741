// Stand-in for the CAD host's colour library: a colour value and a converter from its text forms.
using System;
using System.ComponentModel;
using System.Globalization;

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByLayer = 0xC0,
        ByBlock = 0xC1,
        ByColor = 0xC2,
        ByAci = 0xC3
    }

    public sealed class Color
    {
        private ColorMethod m_colorMethod;
        private byte m_red;
        private byte m_green;
        private byte m_blue;
        private short m_colorIndex;
        private bool m_hasColorName;
        private string m_colorName;
        private string m_bookName;

        private Color()
        {
        }

        public ColorMethod ColorMethod
        {
            get { return m_colorMethod; }
        }

        public byte Red
        {
            get { return m_red; }
        }

        public byte Green
        {
            get { return m_green; }
        }

        public byte Blue
        {
            get { return m_blue; }
        }

        public short ColorIndex
        {
            get { return m_colorIndex; }
        }

        public bool HasColorName
        {
            get { return m_hasColorName; }
        }

        public string ColorName
        {
            get { return m_colorName; }
        }

        public string BookName
        {
            get { return m_bookName; }
        }

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            Color color = new Color();
            color.m_colorMethod = ColorMethod.ByColor;
            color.m_red = red;
            color.m_green = green;
            color.m_blue = blue;
            return color;
        }

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            Color color = new Color();
            color.m_colorMethod = colorMethod;
            color.m_colorIndex = colorIndex;
            return color;
        }

        public static Color FromNames(string colorName, string bookName)
        {
            Color color = new Color();
            color.m_colorMethod = ColorMethod.ByColor;
            color.m_hasColorName = true;
            color.m_colorName = colorName;
            color.m_bookName = bookName;
            return color;
        }

        public override string ToString()
        {
            if (m_hasColorName)
            {
                return m_colorName;
            }
            switch (m_colorMethod)
            {
                case ColorMethod.ByColor:
                    return m_red.ToString(CultureInfo.InvariantCulture) + ","
                        + m_green.ToString(CultureInfo.InvariantCulture) + ","
                        + m_blue.ToString(CultureInfo.InvariantCulture);
                case ColorMethod.ByLayer:
                    return "BYLAYER";
                case ColorMethod.ByBlock:
                    return "BYBLOCK";
                default:
                    return m_colorIndex.ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    public class ColorConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string source = value as string;
            if (source == null)
            {
                return base.ConvertFrom(context, culture, value);
            }

            string text = source.Trim();
            if (string.Equals(text, "BYLAYER", StringComparison.OrdinalIgnoreCase))
            {
                return Color.FromColorIndex(ColorMethod.ByLayer, 256);
            }
            if (string.Equals(text, "BYBLOCK", StringComparison.OrdinalIgnoreCase))
            {
                return Color.FromColorIndex(ColorMethod.ByBlock, 0);
            }

            int index;
            if (TryParseInteger(text, out index))
            {
                if (index >= 1 && index <= 255)
                {
                    return Color.FromColorIndex(ColorMethod.ByAci, (short)index);
                }
                throw new ArgumentException("Colour index out of range 1 to 255: " + source, nameof(value));
            }

            string[] parts = text.Split(',');
            if (parts.Length == 3)
            {
                int red;
                int green;
                int blue;
                if (TryParseChannel(parts[0], out red) && TryParseChannel(parts[1], out green) && TryParseChannel(parts[2], out blue))
                {
                    return Color.FromRgb((byte)red, (byte)green, (byte)blue);
                }
            }

            throw new ArgumentException("Not a colour: " + source, nameof(value));
        }

        private static bool TryParseInteger(string text, out int result)
        {
            return int.TryParse(text.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out result);
        }

        private static bool TryParseChannel(string text, out int result)
        {
            return TryParseInteger(text, out result) && result >= 0 && result <= 255;
        }
    }
}
