// Replacement of the commercial PDF library's fonts, colours and styles, mapped onto PDFsharp.
using System;
using System.Globalization;
using PdfSharp.Drawing;

namespace ceTe.DynamicPDF
{
    /// <summary>
    /// Fonts, colours and line styles keep PDFsharp values and turn them into an XFont, XColor or
    /// XPen only when drawing asks for one, so each call on a shared static font or line style
    /// builds a new font or pen.
    /// </summary>
    public enum TextAlign { Left, Center, Right, Justify, FullJustify }

    public enum VAlign { Top, Center, Bottom }

    public class Font
    {
        protected Font(string family, XFontStyleEx style)
        {
            Family = family;
            Style = style;
        }

        public static Font Helvetica { get; } = new Font("Helvetica", XFontStyleEx.Regular);
        public static Font HelveticaBold { get; } = new Font("Helvetica", XFontStyleEx.Bold);
        public static Font HelveticaOblique { get; } = new Font("Helvetica", XFontStyleEx.Italic);
        public static Font HelveticaBoldOblique { get; } = new Font("Helvetica", XFontStyleEx.BoldItalic);

        internal string Family { get; }
        internal XFontStyleEx Style { get; }

        internal XFont ToXFont(float size)
        {
            return new XFont(Family, size, Style);
        }
    }

    public abstract class Color
    {
        internal abstract XColor ToXColor();
    }

    /// <summary>A colour written as #RRGGBB or #RGB.</summary>
    public class WebColor : Color
    {
        private readonly XColor color;

        public WebColor(string webColor)
        {
            string hex = webColor.Trim().TrimStart('#');
            if (hex.Length == 3)
                hex = string.Concat(hex[0], hex[0], hex[1], hex[1], hex[2], hex[2]);
            int rgb = int.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            color = XColor.FromArgb((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
        }

        internal override XColor ToXColor()
        {
            return color;
        }
    }

    public class LineStyle
    {
        private readonly double[] pattern;

        private LineStyle(params double[] pattern)
        {
            this.pattern = pattern;
        }

        public static LineStyle Solid { get; } = new LineStyle();
        public static LineStyle Dash { get; } = new LineStyle(3, 2);
        public static LineStyle DashLarge { get; } = new LineStyle(6, 3);
        public static LineStyle DashSmall { get; } = new LineStyle(1.5, 1.5);
        public static LineStyle Dots { get; } = new LineStyle(0.5, 1.5);

        internal XPen ToPen(Color color, float width)
        {
            var pen = new XPen(color == null ? XColors.Black : color.ToXColor(), width);
            if (pattern.Length > 0)
                pen.DashPattern = pattern;
            return pen;
        }
    }
}
