/*
 * Renders label elements through pdfBase().PrintTemplateBase into a one-page DynamicPDF document,
 * reads the words back with PdfPig and checks where they land against the label's box. Draw is the
 * shared path: template XML goes in, word bounding boxes come out. PdfPig's y grows upward from
 * the page bottom, so the tests turn it into a distance from the top with 792 minus y, taking the
 * page as 792 points high.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Cete.Dynamic.Generator;
using ceTe.DynamicPDF;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using Xunit;

namespace Evvitro.PO.Tests
{
    /// <summary>The template rules that the purchase-order PDF rests on: labels wrap and align in their box.</summary>
    public class PdfTemplateTests
    {
        // The page margin of -4 moves every element 4 points up and left; PdfPig measures from the bottom.
        private static Word[] Draw(string label)
        {
            // The fragment is wrapped in a page element, so one call can draw several labels, as
            // the J7 test does.
            ceTe.DynamicPDF.Page page = new pdfBase().PrintTemplateBase(XElement.Parse("<page>" + label + "</page>"));
            var document = new Document();
            document.Pages.Add(page);
            var ms = new MemoryStream();
            // The document is drawn into memory and its bytes are parsed again; only page 1 is
            // read.
            document.Draw(ms);
            using (var pdf = PdfDocument.Open(ms.ToArray()))
                return pdf.GetPage(1).GetWords().ToArray();
        }

        [Theory]
        [InlineData("left", "top")]
        [InlineData("right", "bottom")]
        [InlineData("center", "center")]
        [InlineData("fullJustify", "top")]
        public void Label_TextWrapsInsideItsBoxAndAligns(string align, string vAlign)
        {
            // Box from x 104 to 184 and from y 104 to 204 on the page.
            Word[] words = Draw($"<label x=\"108\" y=\"108\" width=\"80\" height=\"100\" font=\"Helvetica\" fontSize=\"10\" align=\"{align}\" vAlign=\"{vAlign}\" text=\"primera segunda tercera cuarta quinta sexta\" />");

            // Left and right are taken over all words; top and bottom are flipped to top-down with
            // 792 minus y, so they compare directly with the box's 104 and 204.
            double left = words.Min(w => w.BoundingBox.Left), right = words.Max(w => w.BoundingBox.Right);
            double top = 792 - words.Max(w => w.BoundingBox.Top), bottom = 792 - words.Min(w => w.BoundingBox.Bottom);
            Assert.Equal(6, words.Length);
            // At least three distinct baselines proves the six words wrapped onto three or more
            // lines inside the 80-point width.
            Assert.True(words.Select(w => w.BoundingBox.Bottom).Distinct().Count() >= 3);
            Assert.InRange(left, 103.5, 184.5);
            Assert.InRange(right, 103.5, 184.5);
            // Words on the same baseline as the first word read form the first line used by the
            // horizontal checks.
            var firstLine = words.Where(w => w.BoundingBox.Bottom == words[0].BoundingBox.Bottom).ToArray();
            if (align == "left")
                Assert.InRange(left, 103.5, 105);
            if (align == "right")
                Assert.InRange(right, 182, 184.5);
            if (align == "center")
                Assert.InRange((firstLine.First().BoundingBox.Left + firstLine.Last().BoundingBox.Right) / 2, 141, 147);
            if (align == "fullJustify")
                Assert.True(firstLine.First().BoundingBox.Left < 105 && firstLine.Last().BoundingBox.Right > 182);
            if (vAlign == "top")
                Assert.InRange(top, 104, 110);
            if (vAlign == "bottom")
                Assert.InRange(bottom, 196, 204);
            if (vAlign == "center")
                Assert.InRange((top + bottom) / 2, 148, 160);
        }

        [Fact]
        public void J7_LabelWithoutFontOrInACommaCulture_KeepsItsOwnFontAndBox()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma, so the fractional x of 108.5 shows whether
            // coordinates are read independently of the current culture; the finally block
            // restores the culture for later tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Word[] words = Draw("<label x=\"108.5\" y=\"108\" width=\"80\" height=\"20\" font=\"HelveticaBold\" fontSize=\"10\" text=\"negrita\" />"
                    + "<label x=\"208.5\" y=\"108\" width=\"80\" height=\"20\" fontSize=\"10\" text=\"normal\" />");
                Assert.Equal(new[] { "negrita", "normal" }, words.Select(w => w.Text));
                // 108.5 minus the 4-point margin is 104.5, and 208.5 gives 204.5 for the second
                // label.
                Assert.InRange(words[0].BoundingBox.Left, 104, 106);
                Assert.InRange(words[1].BoundingBox.Left, 204, 206);
                // The second label has no font attribute, so a different font name shows that the
                // bold font of the first label did not carry over to it.
                Assert.NotEqual(words[0].Letters[0].FontName, words[1].Letters[0].FontName);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
