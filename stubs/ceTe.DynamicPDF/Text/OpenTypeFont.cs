// Replacement of the commercial PDF library's OpenType font. PDFsharp takes fonts only through its
// resolver, so a font read from a stream is drawn with the resolver's Helvetica face.
using System.IO;
using PdfSharp.Drawing;

namespace ceTe.DynamicPDF.Text
{
    public enum LineBreaker { Latin }

    public class OpenTypeFont : Font
    {
        public OpenTypeFont(Stream stream, LineBreaker lineBreaker) : base("Helvetica", XFontStyleEx.Regular)
        {
        }
    }
}
