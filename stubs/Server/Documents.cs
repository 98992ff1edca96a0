// Stand-in of the company server: the PDF documents it returns (production orders, transfer
// vouchers), drawn with PDFsharp from the record's data.
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Server
{
    public static class Pdf
    {
        private const double Margin = 40, RowHeight = 14;

        /// <summary>A letter-size document: a title, header lines, then a table that runs onto more pages.</summary>
        public static byte[] Table(string title, IEnumerable<string> headerLines, string[] columns, double[] widths, IEnumerable<string[]> rows)
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
            var titleFont = new XFont("Helvetica", 14, XFontStyleEx.Bold);
            var boldFont = new XFont("Helvetica", 8, XFontStyleEx.Bold);
            var font = new XFont("Helvetica", 8);
            var document = new PdfDocument();
            XGraphics g = null;
            double y = 0;
            void NewPage()
            {
                g?.Dispose();
                PdfPage page = document.AddPage();
                page.Width = XUnit.FromPoint(612);
                page.Height = XUnit.FromPoint(792);
                g = XGraphics.FromPdfPage(page);
                y = Margin;
            }
            void Row(string[] cells, XFont rowFont)
            {
                if (y + RowHeight > 792 - Margin)
                    NewPage();
                double x = Margin;
                for (int i = 0; i < columns.Length; i++)
                {
                    g.DrawString(i < cells.Length ? cells[i] ?? "" : "", rowFont, XBrushes.Black, new XRect(x, y, widths[i] - 4, RowHeight), XStringFormats.TopLeft);
                    x += widths[i];
                }
                y += RowHeight;
            }
            NewPage();
            g.DrawString(title, titleFont, XBrushes.Black, Margin, y, XStringFormats.TopLeft);
            y += 24;
            foreach (string line in headerLines)
            {
                g.DrawString(line, font, XBrushes.Black, Margin, y, XStringFormats.TopLeft);
                y += RowHeight;
            }
            y += 8;
            Row(columns, boldFont);
            foreach (string[] row in rows)
                Row(row, font);
            g.Dispose();
            var stream = new MemoryStream();
            document.Save(stream, false);
            return stream.ToArray();
        }
    }
}
