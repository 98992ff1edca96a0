/*
 * Checks inventory adjustments and the inventory reports by calling InventoryRepository directly,
 * after the SignIn inherited from ServerTest. Every repository call returns JSON text, which is
 * parsed with JObject and whose named sections are deserialized into entity lists. Export calls
 * return the file in a FileStream field, which Text turns back into tab-separated text for the
 * assertions to search. The expected figures come from the data the tests run against: for
 * example, 500 of product 101 and 300 of product 202 in warehouse 1. Stock-moving steps use
 * TransferTests' helpers and its Today date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Entities.Inventory;
using Evvitro.PO.Backend.Entities.Transfers;
using Evvitro.PO.Backend.Repositories;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evvitro.PO.Tests
{
    /// <summary>J19 adjustments and J20 to J23 reports, as Adjustment and the report screens call the repositories.</summary>
    public class InventoryTests : ServerTest
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own repository
        /// object.
        /// </summary>
        private readonly InventoryRepository repository = new InventoryRepository();

        /// <summary>
        /// JsonConvert turns the FileStream value back into bytes, and those bytes are decoded as
        /// UTF-8; the export assertions then look for whole tab-joined rows in the result.
        /// </summary>
        private static string Text(JObject answer) => System.Text.Encoding.UTF8.GetString(JsonConvert.DeserializeObject<byte[]>(answer["FileStream"].ToString()));

        /// <summary>
        /// Fixes the arguments every adjustment here shares ("1", "Conteo", "1" and
        /// TransferTests.Today), so callers pass only the type ("1" for an entry and "2" for an
        /// exit, as J19 uses them), product, presentation, reason, quantity, unit cost and an
        /// optional batch, which is empty by default.
        /// </summary>
        private async Task<JObject> Adjust(string type, string product, string presentation, string reason, string quantity, string unitCost, string batch = "")
        {
            return JObject.Parse(await repository.MakeAdjustment("1", "Conteo", type, product, presentation, "1", reason, quantity, unitCost, TransferTests.Today, batch));
        }

        [Fact]
        public async Task J19_EntryWithinTolerance_OneOutside_AndAnExit()
        {
            await SignIn();
            var products = JsonConvert.DeserializeObject<List<Product>>(JObject.Parse(await new ProductRepository().GetProductsBySubsidiary("1"))["products"].ToString());
            JObject presentations = JObject.Parse(await new PresentationRepository().GetPresentationsByProduct("101"));
            var types = JsonConvert.DeserializeObject<List<Item>>(JObject.Parse(await repository.GetAdjustmentType())["adjustmentTypes"].ToString());
            var reasons = JsonConvert.DeserializeObject<List<Item>>(JObject.Parse(await repository.GetReasonsByAdjustmentTypeId("1"))["reasons"].ToString());
            // Takes the stock of product 101 in warehouse 1 with no batch; its UnitOfMeasureId is
            // passed to both cost checks below.
            JObject current = JObject.Parse(await repository.GetCurrentInventoryByProductAndWarehouse("101", "1", ""));

            // The same cost check is run twice: 12.50 must come back with Result 1, while 20 must
            // not, and that answer also carries IsMinUnitCost 2 and a LastCost of 12.
            JObject within = JObject.Parse(await repository.IsMoreHigherCost("1", "101", current["UnitOfMeasureId"].ToString(), "1", "12.50"));
            JObject above = JObject.Parse(await repository.IsMoreHigherCost("1", "101", current["UnitOfMeasureId"].ToString(), "1", "20"));
            // Entry of 2 in presentation 1001. Stock goes from 500 to 550, and the 50 added equals
            // 2 × 25, the content asserted for the Bulto 25 kg presentation.
            JObject entry = await Adjust("1", "101", "1001", reasons[0].Id.ToString(), "2", "12.50");
            decimal afterEntry = await Stock(101, 1);
            // Exit of 10 with presentation 0 and unit cost 0. Stock drops from 550 to 540, so this
            // quantity is taken in the base unit.
            JObject exit = await Adjust("2", "101", "0", "4", "10", "0");

            Assert.Contains(products, p => p.Id == 202 && p.Name == "Concha de vainilla");
            Assert.Equal(new[] { "Kilogramo", "Bulto 25 kg" }, JsonConvert.DeserializeObject<List<Item>>(presentations["presentations"].ToString()).Select(p => p.Name));
            Assert.Equal(25, JsonConvert.DeserializeObject<List<PresentationProduct>>(presentations["presentations"].ToString())[1].Content);
            Assert.Equal(new[] { "Entrada", "Salida" }, types.Select(t => t.Name));
            Assert.Equal(500, (decimal)current["Stock"]);
            Assert.Equal("1", within["Result"].ToString());
            Assert.NotEqual("1", above["Result"].ToString());
            Assert.Equal("2", above["IsMinUnitCost"].ToString());
            Assert.Equal(12m, (decimal)above["LastCost"]);
            Assert.Equal("1", entry["MessageType"].ToString());
            Assert.Equal(550, afterEntry);
            Assert.Equal("1", exit["MessageType"].ToString());
            Assert.Equal(540, await Stock(101, 1));
        }

        [Fact]
        public async Task J19_ExitBeyondTheStockOrWithAReasonOfAnotherType_IsRefused()
        {
            await SignIn();

            // Exit of 5 from batch L009 of product 202. The J20 report lists only the empty batch
            // and L001 for this product, so no L009 stock is listed for it.
            JObject tooMuch = await Adjust("2", "202", "0", "4", "5", "0", "L009");
            // Reason 1 used with an exit, which the test's name describes as a reason belonging to
            // another adjustment type.
            JObject wrongReason = await Adjust("2", "202", "0", "1", "5", "0");

            Assert.NotEqual("1", tooMuch["MessageType"].ToString());
            Assert.NotEqual("1", wrongReason["MessageType"].ToString());
            // 300 is the 100 without batch plus the 200 in L001, so neither refused exit changed
            // the stock.
            Assert.Equal(300, await Stock(202, 1));
        }

        [Fact]
        public async Task J20_StockByBatch_FiltersTotalAndExport()
        {
            await SignIn();

            JObject conchas = JObject.Parse(await repository.GetReportInventoryByBatchBySubsidiary("1", "20", "1", "concha", "1", "0", "", "True"));
            JObject consolidated = JObject.Parse(await repository.GetReportInventoryByBatchBySubsidiary("1", "20", "1", "", "0", "1", "", "True"));
            JObject byBatch = JObject.Parse(await repository.GetReportInventoryByBatchBySubsidiary("1", "2", "1", "", "1", "0", "L00", "True"));
            JObject export = JObject.Parse(await repository.ExportReportInventoryByBatchBySubsidiary("1", "concha", "1", "0", "", "True"));

            var rows = JsonConvert.DeserializeObject<List<InventoryProduct>>(conchas["inventoryProducts"].ToString());
            // Rows come one per batch, with the empty batch ahead of L001.
            Assert.Equal(new[] { ("", 100m), ("L001", 200m) }, rows.Select(x => (x.Batch, x.Stock)));
            // The balances of the two rows add up to 1200, and the report's own total gives that
            // same figure as text formatted with a dollar sign, a thousands separator and two
            // decimals.
            Assert.Equal(1200m, rows.Sum(x => x.Balance));
            Assert.Equal("$1,200.00", conchas["total"].ToString());
            var flour = JsonConvert.DeserializeObject<List<InventoryProduct>>(consolidated["inventoryProducts"].ToString()).Where(x => x.ProductId == 101).ToList();
            Assert.Equal(new[] { ("", 500m), ("H002", 200m) }, flour.Select(x => (x.Batch, x.Stock)));
            Assert.Equal(2, (int)byBatch["totalRecords"]);
            // The export row joins warehouse, product code, name, Panadería, batch, unit and stock
            // with tabs.
            Assert.Contains("Almacén General CEDIS\tCONCH\tConcha de vainilla\tPanadería\tL001\tPieza\t200", Text(export));
        }

        [Fact]
        public async Task J21_PlannedAgainstProduced_AndExport()
        {
            await SignIn();

            JObject report = JObject.Parse(await repository.GetReportProductionOrderSubProduct("1", "20", "1", "0", "", "2026-12-01", "2026-12-31"));
            JObject bolillo = JObject.Parse(await repository.GetReportProductionOrderSubProduct("1", "20", "1", "2", "bolillo", "2026-12-07", "2026-12-07"));
            JObject export = JObject.Parse(await repository.ExportReportProductionOrderSubProduct("1", "0", "", "2026-12-01", "2026-12-31"));

            var rows = JsonConvert.DeserializeObject<List<InventoryProductionOrderSubProduct>>(report["reportProductionOrderSubProduct"].ToString());
            // Id 901 fills two rows and 903 comes first, so rows are neither unique per order nor
            // sorted by Id.
            Assert.Equal(new long[] { 903, 901, 901, 902 }, rows.Select(x => x.Id));
            var closed = JsonConvert.DeserializeObject<List<InventoryProductionOrderSubProduct>>(bolillo["reportProductionOrderSubProduct"].ToString()).Single();
            // Difference is planned minus produced: 400 − 380 = 20.
            Assert.Equal((400m, 380m, 20m, "B071"), (closed.Quantity, closed.QuantityProduced, closed.Difference, closed.Batch));
            // The export row adds the date, a name, the warehouse, code, product, unit and batch
            // ahead of the planned, produced and difference figures.
            Assert.Contains("903\t2026-12-07\tLuis Gómez (matutino)\tAlmacén Producción CEDIS\tBOLIL\tBolillo\tPieza\tB071\t400\t380\t20", Text(export));
        }

        [Fact]
        public async Task J22_SentAgainstAccepted_AndExport()
        {
            await SignIn();
            // Sends 30 of HARIN, with no batch, to subsidiary 3 and warehouse 4 while signed in
            // with the default user.
            JObject sent = await TransferTests.Send(await TransferTests.Grid(("HARIN", "", 30)), target: "3", targetWarehouse: "4");
            // The transfer can only be read and accepted after signing in to subsidiary 3.
            await SignIn("admin", "admin123", 3, "Sucursal Sur");
            var transfer = JsonConvert.DeserializeObject<Transfer>(JObject.Parse(await TransferTests.Repository.GetTransferById(sent["Id"].ToString(), "3"))["Transfer"].ToString());
            // Every detail is accepted at 25, whatever quantity was sent, so the 30 sent leaves a
            // difference of 5.
            string accepted = JsonConvert.SerializeObject(transfer.TransferDetails.Select(d => new AcceptedProduct { TransferDetailId = d.Id, Quantity = d.Quantity, AcceptedQuantity = 25, ProductId = d.ProductId, Batch = d.Batch }));
            await TransferTests.Repository.AcceptTransfer("3", transfer.Id.ToString(), TransferTests.Today, "", accepted);
            // Signs back in with the default user, since the reports below are asked for
            // subsidiary 1.
            await SignIn();

            JObject toSur = JObject.Parse(await repository.GetReportTransferDetail("1", "20", "1", "", "3", "harina", "2026-12-01", TransferTests.Today));
            JObject all = JObject.Parse(await repository.GetReportTransferDetail("1", "20", "1", "", "0", "", "2026-12-01", TransferTests.Today));
            JObject export = JObject.Parse(await repository.ExportReportTransferDetail("1", transfer.Reference, "0", "", "2026-12-01", TransferTests.Today));

            var row = JsonConvert.DeserializeObject<List<InventoryTransferDetail>>(toSur["reportTransferDetail"].ToString()).Single();
            // Difference is sent minus accepted: 30 − 25 = 5.
            Assert.Equal((30m, 25m, 5m), (row.Quantity, row.AcceptedQuantity, row.Difference));
            Assert.Equal(4, (int)all["totalRecords"]);
            // The empty batch leaves two adjacent tabs between Kilogramo and 30.
            Assert.Contains(transfer.Reference + "\t" + TransferTests.Today + "\tSucursal Sur\tHARIN\tHarina de trigo\tKilogramo\t\t30\t25\t5", Text(export));
        }

        [Fact]
        public async Task J23_CardexOfThePeriod_HoldsTheMovementsMade()
        {
            await SignIn();
            // Entry of 1 in presentation 1004 at 88; the cardex row shows 10 units, so that
            // presentation holds 10 base units.
            await Adjust("1", "104", "1004", "1", "1", "88");
            await TransferTests.Send(await TransferTests.Grid(("MANTE", "", 4)));

            string cardex = Text(JObject.Parse(await repository.ExportCardexReport("1", "mantequilla", "1", TransferTests.Today, TransferTests.Today)));
            string november = Text(JObject.Parse(await repository.ExportCardexReport("1", "mantequilla", "0", "2026-11-01", "2026-11-30")));

            // Empty entries are dropped, so a trailing CRLF does not add a line; lines[1] and
            // lines[2] are the adjustment and the transfer, in the order they were made.
            string[] lines = cardex.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(3, lines.Length);
            Assert.Contains("Almacén General CEDIS\tMANTE\tMantequilla\t\tAjuste de entrada: Inventario físico - Conteo\t10\t88\t110", lines[1]);
            Assert.Contains("Transferencia enviada", lines[2]);
            // A transfer out shows as −4, and the balance goes from 110 to 106.
            Assert.EndsWith("\t-4\t89.8182\t106", lines[2]);
            // A November period, before these movements, still yields three lines for mantequilla.
            Assert.Equal(3, november.Split("\r\n", StringSplitOptions.RemoveEmptyEntries).Length);
        }
    }
}
