// Replacement of the commercial PDF library's document model (ceTe.DynamicPDF), written from the
// calls that Cete.Dynamic.Generator and Evvitro.PO.Backend make: pages keep their elements and everything is drawn through PDFsharp
// when Document.Draw writes the stream.
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace ceTe.DynamicPDF
{
    public enum PageSize { Letter }

    public enum PageOrientation { Portrait }

    public class Document
    {
        static Document()
        {
            // PDFsharp's core build has no system fonts: the fail-safe resolver serves its own.
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
        }

        public List<Page> Pages { get; } = new List<Page>();

        /// <summary>Writes every page, in the order added, as one PDF into the stream.</summary>
        public void Draw(Stream stream)
        {
            var pdf = new PdfDocument();
            foreach (Page page in Pages)
            {
                PdfPage pdfPage = pdf.AddPage();
                pdfPage.Width = XUnit.FromPoint(page.Width);
                pdfPage.Height = XUnit.FromPoint(page.Height);
                using (XGraphics g = XGraphics.FromPdfPage(pdfPage))
                {
                    foreach (PageElement element in page.Elements)
                        element.Draw(g, page.Margin, page.Margin);
                }
            }
            pdf.Save(stream, false);
        }
    }

    public class Page
    {
        public Page(PageSize size, PageOrientation orientation, float margin)
        {
            Width = 612;
            Height = 792;
            Margin = margin;
        }

        public float Width { get; }
        public float Height { get; }
        /// <summary>Element coordinates start this far inside the page edge.</summary>
        public float Margin { get; }
        public Group Elements { get; } = new Group();
    }

    /// <summary>The elements of a page, drawn in the order they were added.</summary>
    public class Group : List<PageElement>
    {
        public PageElement GetPageElementByID(string id)
        {
            return Find(e => e.ID == id);
        }
    }

    public abstract class PageElement
    {
        public string ID { get; set; }

        internal abstract void Draw(XGraphics g, float offsetX, float offsetY);
    }
}
