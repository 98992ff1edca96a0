/*
 * Drives the transfer flows end to end against the test server through one shared
 * TransferRepository. The Scan, Grid, Bodies and Send helpers build a grid of SubProductTransfer
 * lines from the product and presentation catalogs, add scans per batch and send it, reproducing
 * how the client screens assemble a request. Tests then save drafts, validate, list, export and
 * cancel, and check both the JSON answers and the stock read back afterwards. The tests assume
 * SignIn has filled Context first. One test calls TransferService directly, without the server, to
 * pin the cost rule when stock runs short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Entities.Inventory;
using Evvitro.PO.Backend.Entities.ProductionOrders;
using Evvitro.PO.Backend.Entities.Transfers;
using Evvitro.PO.Backend.Models.Inventory;
using Evvitro.PO.Backend.Repositories;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evvitro.PO.Tests
{
    /// <summary>J14 to J16: transfers made, new and suggested, as Transfers, MakeTransfer, TransferSuggested and IssueElectronicInvoiceDetail call TransferRepository.</summary>
    public class TransferTests : ServerTest
    {
        /// <summary>
        /// Internal, so other test classes can reuse these helpers with the same repository.
        /// </summary>
        internal static readonly TransferRepository Repository = new TransferRepository();
        /// <summary>
        /// This is the yyyy-MM-dd text the repository takes. It serves both as the transfer date
        /// and as the end of every listing range, so rows created during the run fall inside the
        /// range.
        /// </summary>
        internal static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

        /// <summary>A scan as MakeTransfer.ProcessSubProductTransfer counts it.</summary>
        internal static void Scan(SubProductTransfer line, string batch, int qty)
        {
            // Quantity totals every scan of the line, while Batches splits the same total by
            // batch.
            line.Quantity += qty;
            // Batch names compare case-insensitively. For example, scans (L001, 3) then (l001, 2)
            // give Quantity 5 and a single batch with QuantityProduced 5.
            DetailBatch existing = line.Batches.FirstOrDefault(c => c.Batch.ToLower() == batch.ToLower());
            // A new batch takes its units from ContentUnits and its presentation from
            // ItemSelected.Id, so a boxed line records the box size on each batch.
            if (existing == null)
                line.Batches.Add(new DetailBatch { Batch = batch, QuantityProduced = qty, Units = line.ContentUnits, PresentationId = line.ItemSelected.Id, SubProductId = line.SubProductId });
            else
                existing.QuantityProduced += qty;
        }

        /// <summary>MakeTransfer's grid: products by internal code and by presentation barcode, scanned.</summary>
        internal static async Task<List<SubProductTransfer>> Grid(params (string Code, string Batch, int Qty)[] scans)
        {
            // Both catalogs are read for subsidiary 1. byProduct is searched by internal code and
            // byPresentation by presentation barcode.
            var byProduct = JsonConvert.DeserializeObject<List<SubProductTransfer>>(JObject.Parse(await Repository.GetInfoProductsXMLBySubsidiaryId("1"))["infoProducts"].ToString());
            var byPresentation = JsonConvert.DeserializeObject<List<SubProductTransfer>>(JObject.Parse(await Repository.GetInfoPresentationProductsXMLBySubsidiaryId("1"))["infoPresentationProducts"].ToString());
            var grid = new List<SubProductTransfer>();
            foreach (var (code, batch, qty) in scans)
            {
                // A scan joins an existing line when it matches that line's presentation barcode,
                // or matches its internal code while the line is the plain product
                // (ItemSelected.Id 0). A product scanned loose and in boxes therefore makes two
                // lines.
                SubProductTransfer line = grid.FirstOrDefault(l => l.BarCodePresentation == code || (l.InternalCode == code && l.ItemSelected.Id == 0));
                // A new line comes from the presentation catalog first and the product catalog
                // second. First throws when a code is in neither, so an unknown code fails the
                // test.
                if (line == null)
                    grid.Add(line = byPresentation.FirstOrDefault(l => l.BarCodePresentation == code) ?? byProduct.First(l => l.InternalCode == code));
                Scan(line, batch, qty);
            }
            return grid;
        }

        /// <summary>The bodies as UtilWindowUC.GetBodies builds them: one per batch of each line.</summary>
        internal static string Bodies(List<SubProductTransfer> grid)
        {
            // Each batch becomes one Body carrying the line's SubProductId and the batch's
            // presentation and quantity. A line with two batches yields two bodies; a line with no
            // batches yields none.
            return JsonConvert.SerializeObject(grid.SelectMany(l => l.Batches.Select(b => new Evvitro.PO.Backend.Entities.Inventory.Body { SelectedProductId = l.SubProductId, SelectedPresentationId = b.PresentationId, Quantity = b.QuantityProduced, Batch = b.Batch })));
        }

        /// <summary>
        /// The defaults send to target 2, warehouse 3, with no draft and with the invoice off; each
        /// test overrides only the fields it checks.
        /// </summary>
        internal static async Task<JObject> Send(List<SubProductTransfer> grid, string target = "2", string targetWarehouse = "3", string draftId = "0", string type = "4",
            string invoice = "False", string condition = "0", string form = "0", string method = "0", string use = "0", string subAccount = "0")
        {
            // The grid is sent twice: once as per-batch bodies and once as serialized lines. The
            // serialized lines are what the server hands back flagged when stock is short.
            return JObject.Parse(await Repository.TransferInventory("1", "1", target, targetWarehouse, Today, type, "10", "Surtido", condition, form, method, use, subAccount,
                invoice, Bodies(grid), JsonConvert.SerializeObject(grid), draftId));
        }

        private static async Task<JObject> Issued(string status = "0", string reference = "", string page = "1", string pageSize = "20")
        {
            // Lists transfers and drafts for subsidiary 1 up to today, filtered by status and
            // reference and paged.
            return JObject.Parse(await Repository.GetTransfersIssuedWithPending(page, pageSize, "1", reference, status, "2026-12-01", Today));
        }

        [Fact]
        public async Task J15_DraftSavedReadBackAndConfirmed()
        {
            await SignIn();
            // One line is added by internal code and one by presentation barcode. The stock check
            // below deducts 2 × 10 for the second, so each presentation holds 10 units.
            var grid = await Grid(("CONCH", "", 3), ("7502000000038", "", 2));

            JObject saved = JObject.Parse(await Repository.SaveTransferInventory("0", "1", "1", "2", "3", Today, ((byte)TransferType.TRANSPIEZAS).ToString(), "10", "Surtido",
                "0", "0", "0", "0", "0", "False", JsonConvert.SerializeObject(grid), "False"));
            // This Id ties together the later reads and the send. Passing it as draftId turns the
            // draft into a transfer, which is why the unsent list is empty afterwards.
            string draftId = saved["Id"].ToString();
            JObject draft = JObject.Parse(await Repository.GetTransferDraftById(draftId));
            JObject pending = JObject.Parse(await Repository.GetTransferDraft("1", "2026-12-01", Today, ((byte)TransferStatus.PAR_SIN_ENVIAR).ToString()));
            // The draft header statuses are joined with a comma. This query must not list the
            // draft, unlike the unsent-status query above.
            JObject suggestedDrafts = JObject.Parse(await Repository.GetTransferDraft("1", "2026-12-01", Today, ((byte)TransferHeaderStatus.BORRADOR) + "," + (byte)TransferHeaderStatus.ERROR));
            var reloaded = JsonConvert.DeserializeObject<List<SubProductTransfer>>(draft["subProductsTransfer"].ToString());
            JObject sent = await Send(reloaded, draftId: draftId);
            JObject after = JObject.Parse(await Repository.GetTransferDraft("1", "2026-12-01", Today, ((byte)TransferStatus.PAR_SIN_ENVIAR).ToString()));

            Assert.Equal("1", saved["MessageType"].ToString());
            Assert.Equal("2", draft["targetSubsidiaryId"].ToString());
            Assert.Equal(10m, (decimal)draft["profitMargin"]);
            Assert.Equal(new[] { 3m, 2m }, reloaded.Select(l => l.Quantity));
            Assert.Equal(draftId, pending["transferDraft"].Single()["Id"].ToString());
            Assert.Empty(suggestedDrafts["transferDraft"]);
            Assert.Equal("1", sent["MessageType"].ToString());
            Assert.Empty(after["transferDraft"]);
            // Stock read back confirms the movement: 3 loose units of 202 and 2 presentations of
            // 10 units of 203 left subsidiary 1.
            Assert.Equal(300 - 3, await Stock(202, 1));
            Assert.Equal(800 - 2 * 10, await Stock(203, 1));
        }

        [Fact]
        public async Task J15_TransferWithAndWithoutInvoiceFields()
        {
            await SignIn();
            JObject invoice = JObject.Parse(await Repository.IssueElectronicInvoice("1"));
            JObject reasons = JObject.Parse(await Repository.GetCfdiReasons("1", invoice["legalNumberSubsidiary"].ToString()));
            JObject methods = JObject.Parse(await Repository.GetPaymentMethods());
            JObject accounts = JObject.Parse(await Repository.GetAccountListBySubsidiary("1", "3"));
            // Index 1 is used, so the subsidiary must have at least two accounts.
            JObject subAccounts = JObject.Parse(await Repository.GetSubAccountByAccountId("1", accounts["accounts"][1]["Id"].ToString()));

            // Every invoice field comes from the catalogs just read, so the send uses codes the
            // server itself offered.
            JObject withInvoice = await Send(await Grid(("BOLIL", "L002", 20)), invoice: "True", condition: "30", form: methods["paymentMethods"][0]["Id"].ToString(),
                method: "PPD", use: reasons["cfdiReasons"][0]["code"].ToString(), subAccount: subAccounts["subaccounts"][0]["Id"].ToString());
            JObject withoutInvoice = await Send(await Grid(("BOLIL", "L002", 30)), target: "3", targetWarehouse: "4");
            JObject transfer = JObject.Parse(await Repository.GetTransferById(withInvoice["Id"].ToString(), "1"));

            Assert.Equal("true", invoice["issueElectronicInvoice"].ToString().ToLower());
            Assert.Equal("G01", reasons["cfdiReasons"][0]["code"].ToString());
            Assert.Equal("1", withInvoice["MessageType"].ToString());
            Assert.Equal("1", withoutInvoice["MessageType"].ToString());
            // Both sends drew on batch L002 of 203: 20 + 30 = 50, which leaves 450 of 500.
            Assert.Equal(500 - 50, await Stock(203, 1, "L002"));
            Assert.Equal("Sucursal Norte", transfer["Transfer"]["TargetSubsidiaryName"].ToString());
            Assert.Equal(1, (int)transfer["Transfer"]["Status"]);
        }

        [Fact]
        public async Task J15_ShortStockIsRefusedWithTheLinesFlagged()
        {
            await SignIn();
            // Both CONCH scans merge into one line with two batches. L009 has no stock, so the
            // whole CONCH line is flagged. HARIN has enough stock. MANTE splits into a loose line
            // and a boxed line.
            var grid = await Grid(("CONCH", "L001", 150), ("CONCH", "L009", 1), ("HARIN", "", 5), ("MANTE", "", 15), ("7501000000042", "", 9));

            JObject check = JObject.Parse(await Repository.ValidateStockByProducts(JsonConvert.SerializeObject(grid), "1", "1", "2"));
            // The refused send returns MessageType 2 with the same flags as the separate
            // validation and moves nothing, so L001 still holds 200.
            JObject refused = await Send(grid);

            var flagged = JsonConvert.DeserializeObject<List<SubProductTransfer>>(refused["subProductTransfer"].ToString());
            var validated = JsonConvert.DeserializeObject<List<SubProductTransfer>>(check["subProductTransfer"].ToString());
            Assert.Equal("2", refused["MessageType"].ToString());
            Assert.True(flagged.Single(l => l.InternalCode == "CONCH").IsNotEnoughInventory);
            Assert.False(flagged.Single(l => l.InternalCode == "HARIN").IsNotEnoughInventory);
            // 15 kg loose and 9 boxes of 10 kg of the 100 kg of butter: the boxes go over.
            Assert.Equal(new[] { false, true }, validated.Where(l => l.InternalCode == "MANTE").Select(l => l.IsNotEnoughInventory));
            Assert.Equal(new[] { false, true }, flagged.Where(l => l.InternalCode == "MANTE").Select(l => l.IsNotEnoughInventory));
            Assert.Equal(200, validated.Single(l => l.InternalCode == "CONCH").Batches.Single(b => b.Batch == "L001").StockCurrent);
            Assert.Equal(0, validated.Single(l => l.InternalCode == "CONCH").Batches.Single(b => b.Batch == "L009").StockCurrent);
            Assert.Equal(200, await Stock(202, 1, "L001"));
        }

        [Fact]
        public void J15_CostWithoutBatch_WhenStockRunsShort_CostsTheStockThereIs()
        {
            // The line needs 5 with no batch, while stock offers 4 at unit cost 3. Only what
            // exists is costed, 4 × 3 = 12, and the input is drained to 0.
            var line = new SubProductTransfer { SubProductId = 7, Units = 2 };
            line.Batches.Add(new DetailBatch { Batch = "", QuantityProduced = 5 });
            var stock = new List<Input> { new Input { Quantity = 4, UnitCost = 3 } };

            new TransferService().CalculationTotalCostWithoutBatch(stock, 7, new List<MatrixInputsByProduct>(), new List<SubProductTransfer> { line });

            Assert.Equal(12, line.TotalCost);
            Assert.Equal(0, stock[0].Quantity);
        }

        [Fact]
        public async Task J14_ListViewPdfXlsAndCancels()
        {
            await SignIn();
            JObject sent = await Send(await Grid(("CONCH", "L001", 25)));
            // A draft to target 3 is saved beside the sent transfer, so the listing mixes one
            // draft row (IsTransferExisting false) with transfers.
            await Repository.SaveTransferInventory("0", "1", "1", "3", "4", Today, "4", "0", "Borrador", "0", "0", "0", "0", "0", "False",
                JsonConvert.SerializeObject(await Grid(("BOLIL", "", 1))), "False");
            string id = sent["Id"].ToString();

            JObject all = await Issued();
            JObject pagedFirst = await Issued(pageSize: "1");
            JObject inProcess = await Issued("1");
            JObject byReference = await Issued(reference: "1-3-" + id);
            var transfer = JsonConvert.DeserializeObject<Transfer>(JObject.Parse(await Repository.GetTransferById(id, "1"))["Transfer"].ToString());
            // Both exports return their file as a byte array in FileStream. The XLS is read as
            // UTF-8 text with tab-separated cells, which the Contains check below relies on.
            string pdf = string.Join(" ", PurchaseOrderPdfTests.PagesText(JsonConvert.DeserializeObject<byte[]>(JObject.Parse(await Repository.ExportTransferPDF("1", id))["FileStream"].ToString())));
            string xls = System.Text.Encoding.UTF8.GetString(JsonConvert.DeserializeObject<byte[]>(JObject.Parse(await Repository.ExportTransferXLS("1", id))["FileStream"].ToString()));
            JObject cancelled = JObject.Parse(await Repository.CancelTransfer("1", id));
            // A second cancel of the same transfer must be refused.
            JObject again = JObject.Parse(await Repository.CancelTransfer("1", id));
            // The draft is picked as the first listed row that is not an existing transfer.
            JObject draftCancelled = JObject.Parse(await Repository.CancelTransferDraft(all["transfers"].First(t => !(bool)t["IsTransferExisting"])["Id"].ToString()));
            JObject after = await Issued();

            var rows = JsonConvert.DeserializeObject<List<Transfer>>(all["transfers"].ToString());
            Assert.Equal(new[] { false, true, true, true }, rows.Select(t => t.IsTransferExisting));
            Assert.Equal("Pendiente de enviar", rows[0].StatusDescription);
            // With page size 1 the page count equals the row count: four rows.
            Assert.Equal(4, (int)pagedFirst["totalPages"]);
            Assert.Equal(new[] { transfer.Reference, "1-3-1" }, inProcess["transfers"].Select(t => JsonConvert.DeserializeObject<Transfer>(t.ToString()).Reference));
            Assert.Single(byReference["transfers"]);
            Assert.Equal("L001", transfer.TransferDetails.Single().Batch);
            Assert.Contains(transfer.Reference, pdf);
            Assert.Contains("Concha de vainilla", pdf);
            Assert.Contains("CONCH\tConcha de vainilla\tPieza\tL001\t25", xls);
            Assert.Equal("1", cancelled["MessageType"].ToString());
            Assert.NotEqual("1", again["MessageType"].ToString());
            Assert.Equal("1", draftCancelled["MessageType"].ToString());
            // Cancelling returned the 25 units to L001, bringing it back to 200.
            Assert.Equal(200, await Stock(202, 1, "L001"));
            Assert.Equal("Cancelada", JsonConvert.DeserializeObject<List<Transfer>>(after["transfers"].ToString()).Single(t => t.Id.ToString() == id).StatusDescription);
            Assert.DoesNotContain(after["transfers"], t => !(bool)t["IsTransferExisting"]);
        }

        [Fact]
        public async Task J16_SuggestionForADateTargetAndType_SentAndExported()
        {
            await SignIn();

            JObject types = JObject.Parse(await Repository.GetTransferTypes());
            // The suggestion is asked for a date, target 2, warehouse 3 and type TRASPASO. The
            // same query with type 2 must also bring subproduct 101.
            JObject suggested = JObject.Parse(await Repository.GetTransfersSuggested("2026-12-10", "2", "3", ((byte)TransferType.TRASPASO).ToString()));
            JObject byReorder = JObject.Parse(await Repository.GetTransfersSuggested("2026-12-10", "2", "3", "2"));
            var grid = JsonConvert.DeserializeObject<List<SubProductTransfer>>(suggested["transfersSuggested"].ToString());
            // Each suggested line is scanned on L002 for its required quantity capped at 50. Only
            // 203 is kept afterwards, so a requirement of 160 is sent as 50.
            grid.ForEach(l => Scan(l, "L002", (int)Math.Min(l.QuantityRequired, 50)));
            grid.RemoveAll(l => l.SubProductId != 203);
            JObject sent = await Send(grid, type: "1");
            JObject export = JObject.Parse(await Repository.ExportTransferSuggested("CEDIS Centro", "Almacén General CEDIS", "Sucursal Norte", "Almacén Norte", "Orden de producción",
                "2026-12-10", JsonConvert.SerializeObject(grid), "", "0"));
            string sheet = System.Text.Encoding.UTF8.GetString(JsonConvert.DeserializeObject<byte[]>(export["FileStream"].ToString()));

            Assert.Equal(new long[] { 1, 2 }, types["transferTypes"].Select(t => (long)t["Id"]));
            Assert.Equal(new[] { (202L, 90m), (203L, 160m) }, suggested["transfersSuggested"].Select(l => ((long)l["SubProductId"], (decimal)l["QuantityRequired"])));
            Assert.Contains(byReorder["transfersSuggested"], l => (long)l["SubProductId"] == 101);
            Assert.Equal("1", sent["MessageType"].ToString());
            Assert.Equal(500 - 50, await Stock(203, 1, "L002"));
            // The sheet row shows the 160 required beside the 50 sent.
            Assert.Contains("BOLIL\tBolillo\tPieza\t160\t50", sheet);
        }
    }
}
