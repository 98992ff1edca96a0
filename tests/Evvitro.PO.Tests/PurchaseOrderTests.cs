/*
 * Exercises OrderRepository for purchase orders received from other branches (J5), orders made to
 * suppliers (J6) and the PDF of a fetched order (J7). Bodies turns an order's lines into the
 * positional string the repository expects, and Accept sends it together with the branch and
 * warehouse of both sides. Results come back as Result, with type 1 for success and 2 for a
 * refusal whose mesage names the cause. Stock is read through GetReceivedOrdersDetail, and the
 * tests rest on seeded orders 501 to 504 and 601 to 604.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evvitro.PO.Backend.Constants;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.PDF;
using Evvitro.PO.Backend.Repositories;
using Xunit;

namespace Evvitro.PO.Tests
{
    /// <summary>J5 received and J6 made purchase orders, and J7 the PDF of a fetched order, as the MainWindow screens call them.</summary>
    public class PurchaseOrderTests : ServerTest
    {
        private readonly OrderRepository orders = new OrderRepository();

        /// <summary>The lines as DetailReceivedPurchaseOrders and DetailMadePurchaseOrders send them.</summary>
        private static string Bodies(PurchaseOrderComplete oc)
        {
            // Fields are positional and separated by "!", and each line ends with "|": quantity, a
            // blank, unit cost, amount, two zeros, unit, product, presentation and order ids, two
            // blanks, the current time and the presentation content.
            string products = "";
            foreach (var product in oc.Order.PurchaseOrderDetails)
                products = products
                         + product.Quantity + "! !"
                         + product.UnitCost + "!"
                         + product.Amount + "!0!0!"
                         + product.UnitOfMeasureId + "!" + product.ProductId + "!" + product.PresentationId + "!" + product.PurchaseOrderId + "! ! !" + DateTime.Now.ToString() + "!" + product.PresentationContent + "|";
            return products;
        }

        private Task<Result> Accept(PurchaseOrder order, PurchaseOrderComplete oc)
        {
            // The reference and the branch and warehouse of the listed order go first, followed by
            // those of the fetched detail; the remaining arguments are fixed blanks, zeros, the
            // current time and "False".
            return orders.AcceptPurchaseOrder(oc.Order.Reference, order.SubsidiaryId.ToString(), order.WarehouseId.ToString(), oc.Order.SubsidiaryId.ToString(),
                oc.Order.WarehouseId.ToString(), Bodies(oc), oc.Order.Id.ToString(), " ", " ", " ", "0", " ", DateTime.Now.ToString(), false.ToString(), "0", "0");
        }

        [Fact]
        public async Task J5_ReceivedOrders_DetailThenAcceptAndReject()
        {
            await SignIn();

            var received = await orders.GetReceivedOrders();
            PurchaseOrder order = received.Single(o => o.Id == 501);
            PurchaseOrderComplete oc = await orders.GetReceivedOrdersDetail(order.Id, order.WarehouseId);
            Result accepted = await Accept(order, oc);
            Result rejected = await orders.PurchaseOrderConfirmation_Partial("1", "502");
            var after = await orders.GetReceivedOrders();

            // The list keeps the order in which the server returns it.
            Assert.Equal(new[] { 503, 504, 501, 502 }, received.Select(o => o.Id));
            Assert.Equal("Sucursal Norte", oc.Order.SubsidiaryName);
            Assert.Equal(new[] { "Concha de vainilla", "Bolillo" }, oc.Order.PurchaseOrderDetails.Select(d => d.ProductName));
            Assert.Equal(20, oc.Order.PurchaseOrderDetails[0].PresentationContent);
            Assert.Equal(1, accepted.type);
            Assert.Equal(1, rejected.type);
            // After acceptance 501 has status 3, and 502, rejected through
            // PurchaseOrderConfirmation_Partial, has status 2.
            Assert.Equal(3, after.Single(o => o.Id == 501).Status);
            Assert.Equal(2, after.Single(o => o.Id == 502).Status);
        }

        [Fact]
        public async Task J5_AcceptMovesTheLinesToTheOrderingBranch_AndOnlyOnce()
        {
            await SignIn();
            PurchaseOrder order = (await orders.GetReceivedOrders()).Single(o => o.Id == 501);
            // Stock is read from the first line of the detail fetched for warehouse 3.
            decimal stockBefore = (await orders.GetReceivedOrdersDetail(501, 3)).Order.PurchaseOrderDetails[0].Stock;

            PurchaseOrderComplete oc = await orders.GetReceivedOrdersDetail(501, 3);
            await Accept(order, oc);
            // Accepting the same order again must be refused, so the stock moves only once.
            Result again = await Accept(order, oc);
            decimal stockAfter = (await orders.GetReceivedOrdersDetail(501, 3)).Order.PurchaseOrderDetails[0].Stock;

            // The 3 units accepted, at a presentation content of 20 each, add 3 × 20 = 60 units.
            Assert.Equal(stockBefore + 3 * 20, stockAfter);
            Assert.Equal(2, again.type);
        }

        [Fact]
        public async Task J5_AcceptWithoutStockAtTheSupplyingBranch_IsRefused()
        {
            await SignIn();
            PurchaseOrder order = (await orders.GetReceivedOrders()).Single(o => o.Id == 502);
            PurchaseOrderComplete oc = await orders.GetReceivedOrdersDetail(502, 4);
            // 100 exceeds what the supplying branch holds, so the refusal must name the product
            // and 502 stays at status 1.
            oc.Order.PurchaseOrderDetails[0].Quantity = 100;

            Result result = await Accept(order, oc);

            Assert.Equal(2, result.type);
            Assert.Contains("Harina de trigo", result.mesage);
            Assert.Equal(1, (await orders.GetReceivedOrders()).Single(o => o.Id == 502).Status);
        }

        [Fact]
        public async Task J6_MadeOrders_FilterReceiveAndCancel()
        {
            await SignIn();

            // Status "1" over the last two years gives the orders in process; status "0" with
            // empty dates gives all four; the November window matches only 604.
            var inProcess = await orders.GetMadeOrders("", "1", DateTime.Now.AddYears(-2).ToString(), DateTime.Now.ToString());
            var all = await orders.GetMadeOrders("", "0", "", "");
            var november = await orders.GetMadeOrders("", "0", new DateTime(2026, 11, 1).ToString(), new DateTime(2026, 11, 30).ToString());
            PurchaseOrderComplete oc = await orders.GetReceivedOrdersDetail(601, 1);
            decimal flourBefore = oc.Order.PurchaseOrderDetails[0].Stock;
            // Receiving 601 from the supplier takes the fetched lines as they are.
            Result received = await orders.AddProducFromPurchaseOrderSupplier(oc.Order.SubsidiaryId.ToString(), oc.Order.Id.ToString(), oc.Order.SupplierId.ToString(),
                oc.Order.WarehouseId.ToString(), DateTime.Now.ToString(), Bodies(oc));
            // 602 is cancelled under the detail's target subsidiary.
            Result cancelled = await orders.DeletePurchaseOrder_Partial(oc.Order.TargetSubsidiaryId.ToString(), "602");
            var after = await orders.GetMadeOrders("", "0", "", "");

            Assert.Equal(new[] { 601, 602 }, inProcess.Select(o => o.Id));
            Assert.Equal(4, all.Count);
            Assert.Equal(new[] { 604 }, november.Select(o => o.Id));
            Assert.Equal(1, received.type);
            // 10 presentations of 25 add 10 × 25 = 250 to the first line's stock.
            Assert.Equal(flourBefore + 10 * 25, (await orders.GetReceivedOrdersDetail(601, 1)).Order.PurchaseOrderDetails[0].Stock);
            // After receiving, 601 has status 3; the cancelled 602 has status 4.
            Assert.Equal(3, after.Single(o => o.Id == 601).Status);
            Assert.Equal(1, cancelled.type);
            Assert.Equal(4, after.Single(o => o.Id == 602).Status);
        }

        [Fact]
        public async Task J7_PdfOfAFetchedOrder_ShowsNumberProductAndTotal()
        {
            await SignIn();
            PurchaseOrderComplete oc = await orders.GetReceivedOrdersDetail(601, 1);

            var stream = new MemoryStream();
            new PdfGenerator().GeneratePDF(ref stream, oc.Order, 0);
            string text = string.Join(" ", PurchaseOrderPdfTests.PagesText(stream.ToArray()));

            Assert.Contains("601", text);
            Assert.Contains("Harinas del Bajío", text);
            Assert.Contains("Azúcar refinada", text);
            Assert.Contains(4600m.ToString("C"), text);
            // Before anything is received the first line has a QuantityInUM of 0.
            Assert.Equal(0, oc.Order.PurchaseOrderDetails[0].QuantityInUM);

            // The order is received and then fetched again, so the second PDF prints the received
            // quantities.
            await orders.AddProducFromPurchaseOrderSupplier(oc.Order.SubsidiaryId.ToString(), oc.Order.Id.ToString(), oc.Order.SupplierId.ToString(),
                oc.Order.WarehouseId.ToString(), DateTime.Now.ToString(), Bodies(oc));
            stream = new MemoryStream();
            new PdfGenerator().GeneratePDF(ref stream, (await orders.GetReceivedOrdersDetail(601, 1)).Order, 0);
            string received = string.Join(" ", PurchaseOrderPdfTests.PagesText(stream.ToArray()));
            // Ordered, received and difference of each line.
            Assert.Contains("10 10 0", received);
            Assert.Contains("2 2 0", received);
        }
    }
}
