// Replacement of the commercial PDF library's text label: the text wraps inside its box and is
// aligned horizontally and vertically there, drawn through PDFsharp.
using System.Collections.Generic;
using System.Linq;
using PdfSharp.Drawing;

namespace ceTe.DynamicPDF.PageElements
{
    public class Label : PageElement
    {
        private readonly float x, y, width, height;

        public Label(string text, float x, float y, float width, float height)
        {
            Text = text;
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public string Text { get; set; }
        public Font Font { get; set; } = Font.Helvetica;
        /// <summary>0, as a template without fontSize gives, draws at 12 points.</summary>
        public float FontSize { get; set; }
        public TextAlign Align { get; set; } = TextAlign.Left;
        public VAlign VAlign { get; set; } = VAlign.Top;
        public Color TextColor { get; set; }

        /// <summary>The lines the text takes in the box, each ending its paragraph or not.</summary>
        internal List<(string[] Words, bool EndsParagraph)> Wrap(XGraphics g, XFont font)
        {
            var lines = new List<(string[], bool)>();
            foreach (string paragraph in (Text ?? "").Replace("\r", "").Split('\n'))
            {
                var line = new List<string>();
                foreach (string word in paragraph.Split(' ').Where(w => w.Length > 0))
                {
                    string rest = word;
                    while (rest.Length > 0)
                    {
                        var candidate = new List<string>(line) { rest };
                        if (g.MeasureString(string.Join(" ", candidate), font).Width <= width || (line.Count == 0 && rest.Length == 1))
                        {
                            line.Add(rest);
                            rest = "";
                        }
                        else if (line.Count > 0)
                        {
                            lines.Add((line.ToArray(), false));
                            line.Clear();
                        }
                        else
                        {
                            // A word wider than the box is broken where it stops fitting.
                            int fits = 1;
                            while (fits < rest.Length && g.MeasureString(rest.Substring(0, fits + 1), font).Width <= width)
                                fits++;
                            lines.Add((new[] { rest.Substring(0, fits) }, false));
                            rest = rest.Substring(fits);
                        }
                    }
                }
                lines.Add((line.ToArray(), true));
            }
            return lines;
        }

        internal override void Draw(XGraphics g, float offsetX, float offsetY)
        {
            XFont font = Font.ToXFont(FontSize > 0 ? FontSize : 12);
            XBrush brush = new XSolidBrush(TextColor == null ? XColors.Black : TextColor.ToXColor());
            var lines = Wrap(g, font);
            double lineHeight = font.GetHeight();
            double top = y + offsetY;
            if (VAlign == VAlign.Center)
                top += (height - lines.Count * lineHeight) / 2;
            else if (VAlign == VAlign.Bottom)
                top += height - lines.Count * lineHeight;
            foreach (var (words, endsParagraph) in lines)
            {
                double left = x + offsetX;
                double space = g.MeasureString(" ", font).Width;
                double textWidth = words.Sum(w => g.MeasureString(w, font).Width) + space * (words.Length - 1);
                bool spread = words.Length > 1 && (Align == TextAlign.FullJustify || (Align == TextAlign.Justify && !endsParagraph));
                if (spread)
                    space += (width - textWidth) / (words.Length - 1);
                else if (Align == TextAlign.Center)
                    left += (width - textWidth) / 2;
                else if (Align == TextAlign.Right)
                    left += width - textWidth;
                foreach (string word in words)
                {
                    g.DrawString(word, font, brush, left, top, XStringFormats.TopLeft);
                    left += g.MeasureString(word, font).Width + space;
                }
                top += lineHeight;
            }
        }
    }
}
