/*
 * Builds purchase orders in memory, renders them with PdfGenerator.GeneratePDF into a MemoryStream
 * and reads the text back with PdfPig to check what is printed. Order and PagesText are internal
 * static, so the production-order and purchase-order server tests reuse them to build or read
 * PDFs. No server call is made here.
 */
using System;
using System.IO;
using System.Linq;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.PDF;
using UglyToad.PdfPig;
using Xunit;

namespace Evvitro.PO.Tests
{
    /// <summary>J7: the purchase-order PDF, as the purchase-order screens make it.</summary>
    public class PurchaseOrderPdfTests
    {
        /// <summary>
        /// Id 4521 and TotalPurchase 1234.5 are set explicitly, so the printed total never depends
        /// on the lines, each of which is 2 units at a cost of 10.
        /// </summary>
        internal static PurchaseOrder Order(short status, int lines)
        {
            var po = new PurchaseOrder
            {
                Id = 4521, Status = status, PurchaseOrderDate = new DateTime(2026, 12, 1),
                SubsidiaryBussinesName = "Panificadora del Centro", SubsidiaryLegalNumber = "PCE010101AB1",
                SubsidiaryStreet = "Av. Juárez 12", SubsidiarySuburb = "Centro", SubsidiaryCity = "Puebla", SubsidiaryState = "Puebla",
                SupplierName = "Harinas del Bajío", SupplierStreet = "Calle 5", SupplierSuburb = "Industrial",
                SupplierCity = "León", SupplierState = "Guanajuato", TargetSubsidiaryName = "Sucursal Norte", SubsidiaryName = "Sucursal Sur",
                TotalPurchase = 1234.5m
            };
            for (int i = 1; i <= lines; i++)
                po.PurchaseOrderDetails.Add(new PurchaseOrderDetail
                {
                    InternalCode = "HAR" + i, ProductName = i == 1 ? "Harina de trigo extra fina para panadería" : "Azúcar refinada " + i,
                    PresentationName = "Bulto 25 kg", UnitCostOrigen = 10, Quantity = 2, QuantityInUM = 1
                });
            return po;
        }

        internal static string[] PagesText(byte[] pdf)
        {
            // One string per page with the words joined by spaces, so a phrase matches only when
            // its words come out in that order on one page.
            using (var doc = PdfDocument.Open(pdf))
                return doc.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToArray();
        }

        private static byte[] Generate(PurchaseOrder po, byte orderType)
        {
            var stream = new MemoryStream();
            // GeneratePDF writes into the stream passed by reference, which is then copied to a
            // byte array.
            new PdfGenerator().GeneratePDF(ref stream, po, orderType);
            return stream.ToArray();
        }

        [Theory]
        [InlineData(0, "Harinas")]
        [InlineData(1, "Sucursal Sur")]
        public void J7_PurchaseOrderPdf_ShowsNumberProductAndTotal(byte orderType, string party)
        {
            string text = string.Join(" ", PagesText(Generate(Order(1, 3), orderType)));

            Assert.Contains("4521", text);
            Assert.Contains(party, text);
            Assert.Contains("Harina de trigo", text);
            // The expected total is formatted with the current culture's currency format.
            Assert.Contains(1234.5m.ToString("C"), text);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        public void J7_LineWithoutProductName_IsPrintedWithTheOthers(short status)
        {
            PurchaseOrder po = Order(status, 2);
            // With a null product name the line must still print its code, and the next line must
            // print normally.
            po.PurchaseOrderDetails[0].ProductName = null;

            string text = string.Join(" ", PagesText(Generate(po, 0)));

            Assert.Contains("HAR1", text);
            Assert.Contains("Azúcar refinada 2", text);
        }

        [Fact]
        public void J7_ReceivedLayoutWithManyRows_BreaksPagesAndKeepsTheTotal()
        {
            // Sixty lines in status Enviada force a page break; the "Cant. recibida" header must
            // repeat on the second page, and the last row and the total must land on the final
            // page.
            PurchaseOrder po = Order((short)PurchaseOrderStatus.Enviada, 60);

            string[] pages = PagesText(Generate(po, 0));

            Assert.True(pages.Length >= 2);
            Assert.Contains("Cant. recibida", pages[0]);
            Assert.Contains("Cant. recibida", pages[1]);
            Assert.Contains("HAR60", pages.Last());
            Assert.Contains(1234.5m.ToString("C"), pages.Last());
        }
    }
}
