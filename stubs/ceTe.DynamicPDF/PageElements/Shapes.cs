// Replacement of the commercial PDF library's lines, rectangles and images, drawn through PDFsharp.
using System.IO;
using ceTe.DynamicPDF.Imaging;
using PdfSharp.Drawing;

namespace ceTe.DynamicPDF.PageElements
{
    public class Line : PageElement
    {
        private readonly float x1, y1, x2, y2, width;

        public Line(float x1, float y1, float x2, float y2, float width)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
            this.width = width;
        }

        public Color Color { get; set; }
        public LineStyle Style { get; set; } = LineStyle.Solid;

        internal override void Draw(XGraphics g, float offsetX, float offsetY)
        {
            g.DrawLine(Style.ToPen(Color, width), x1 + offsetX, y1 + offsetY, x2 + offsetX, y2 + offsetY);
        }
    }

    public class Rectangle : PageElement
    {
        private readonly float x, y, width, height;

        public Rectangle(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float BorderWidth { get; set; } = 1;
        public Color BorderColor { get; set; }
        public Color FillColor { get; set; }
        public float CornerRadius { get; set; }

        internal override void Draw(XGraphics g, float offsetX, float offsetY)
        {
            XPen pen = BorderWidth > 0 ? LineStyle.Solid.ToPen(BorderColor, BorderWidth) : null;
            XBrush brush = FillColor == null ? null : new XSolidBrush(FillColor.ToXColor());
            if (CornerRadius > 0)
                g.DrawRoundedRectangle(pen, brush, x + offsetX, y + offsetY, width, height, CornerRadius * 2, CornerRadius * 2);
            else
                g.DrawRectangle(pen, brush, x + offsetX, y + offsetY, width, height);
        }
    }

    public class Image : PageElement
    {
        private readonly byte[] data;
        private readonly float x, y;

        /// <summary>A null stream, such as a missing resource, draws nothing.</summary>
        public Image(Stream stream, float x, float y, float scale)
        {
            if (stream != null)
            {
                var ms = new MemoryStream();
                stream.CopyTo(ms);
                data = ms.ToArray();
            }
            // The scale argument is never used in this stub, so the image is drawn at its own size
            // or at Width and Height, unlike DynamicPDF, whose image is scaled by it.
            this.x = x;
            this.y = y;
        }

        public Image(ImageData imageData, float x, float y)
        {
            data = imageData?.GetBytes();
            this.x = x;
            this.y = y;
        }

        public float Width { get; set; }
        public float Height { get; set; }

        internal override void Draw(XGraphics g, float offsetX, float offsetY)
        {
            if (data == null)
                return;
            using (XImage image = XImage.FromStream(new MemoryStream(data)))
                g.DrawImage(image, x + offsetX, y + offsetY, Width > 0 ? Width : image.PointWidth, Height > 0 ? Height : image.PointHeight);
        }
    }
}
