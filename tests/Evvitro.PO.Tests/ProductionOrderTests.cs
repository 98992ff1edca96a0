/*
 * Drives ProductionOrderRepository, and InventoryRepository for sub-product entry, against the
 * server after the inherited SignIn, then reads the JSON answers with JObject and checks statuses,
 * quantities and stock through the inherited Stock helper. Orders are always reloaded with Order
 * after a write, so assertions see what the server saved rather than the local copy. Answers carry
 * MessageType "1" on success, "2" with an Ingredients list when stock is short, and "3" when the
 * order is no longer pending or has no input warehouse. The tests rest on seeded orders 901 to
 * 904, raw material 101 and sub-products 201 to 204.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evvitro.PO.Backend;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Entities.ProductionOrders;
using Evvitro.PO.Backend.Repositories;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evvitro.PO.Tests
{
    /// <summary>J9 to J13: production orders and sub-product entry, as the production screens call the repositories.</summary>
    public class ProductionOrderTests : ServerTest
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so every test gets its own repository.
        /// </summary>
        private readonly ProductionOrderRepository repository = new ProductionOrderRepository();

        private async Task<ProductionOrder> Order(long id)
        {
            // The answer is a JSON string whose productionOrder property holds the order itself.
            JObject answer = JObject.Parse(await repository.GetProductionOrder(id.ToString()));
            return JsonConvert.DeserializeObject<ProductionOrder>(answer["productionOrder"].ToString());
        }

        private async Task<JObject> Search(string page, string pageSize, string type = "0", string status = "0")
        {
            // Owner "1" and the December 2026 range are fixed; type and status default to "0",
            // which in J9 returns all four orders, while status "1" narrows the list to pending
            // ones.
            return JObject.Parse(await repository.GetProductionOrders(page, pageSize, "1", "0", type, "2026-12-01", "2026-12-31", status));
        }

        /// <summary>A close or partial load as ProductionOrderDetail sends it: the pending quantities of this load.</summary>
        private Task<string> Load(ProductionOrder order, bool close, params (long SubProductId, string Batch, decimal Quantity)[] scans)
        {
            // Each scan becomes one sub-product with a single batch, with both produced and
            // to-produce set to the scanned amount, so the request carries only what this load
            // adds.
            var info = new InfoSubProducts
            {
                SubProducts = scans.Select(s => new SubProduct
                {
                    SubProductId = s.SubProductId, QuantityProduced = s.Quantity, QuantityToProduce = s.Quantity,
                    Batches = new List<DetailBatch> { new DetailBatch { Batch = s.Batch, QuantityProduced = s.Quantity, QuantityToProduce = s.Quantity } }
                }).ToList()
            };
            // The order's own warehouse, input warehouse and IsSearchDeep are sent as strings;
            // close false makes a partial load and true closes the order.
            return repository.CloseProductionOrder("1", order.WarehouseId.ToString(), order.WarehouseInputId.ToString(), "1", order.IsSearchDeep.ToString(),
                order.Id.ToString(), JsonConvert.SerializeObject(info), true, close);
        }

        [Fact]
        public async Task J9_Search_PagesFiltersCancelAndPdf()
        {
            await SignIn();

            // With a page size of 3 and four matching orders, the first page holds three and the
            // second page only the remaining 904.
            JObject first = await Search("1", "3");
            JObject second = await Search("2", "3");
            JObject pending = await Search("1", "20", status: "1");
            // 902 is still pending and can be cancelled, while 903 is no longer pending and must
            // be refused.
            JObject cancel = JObject.Parse(await repository.CancelProductionOrder("1", "902"));
            JObject cancelClosed = JObject.Parse(await repository.CancelProductionOrder("1", "903"));
            JObject pdf = JObject.Parse(await repository.ExportProductionOrderPDF("901"));
            // FileStream holds the PDF as a JSON-serialized byte array, which Newtonsoft writes as
            // base64 and reads back to bytes here.
            string text = string.Join(" ", PurchaseOrderPdfTests.PagesText(JsonConvert.DeserializeObject<byte[]>(pdf["FileStream"].ToString())));

            Assert.Equal(2, (int)first["totalPages"]);
            Assert.Equal(4, (int)first["totalRecords"]);
            Assert.Equal(new long[] { 904 }, second["productionOrders"].Select(o => (long)o["Id"]));
            Assert.Equal(new long[] { 902, 901 }, pending["productionOrders"].Select(o => (long)o["Id"]));
            Assert.Equal("1", cancel["MessageType"].ToString());
            // After the cancellation the reloaded order carries status 3.
            Assert.Equal(3, (await Order(902)).ProductionOrderStatusId);
            Assert.NotEqual("1", cancelClosed["MessageType"].ToString());
            Assert.Contains("901", text);
            Assert.Contains("Concha de vainilla", text);
            Assert.Contains("Harina de trigo", text);
        }

        [Fact]
        public async Task J9_CancelAnOrderWithPartialLoads_IsRefused()
        {
            await SignIn();
            // A partial load of 10 on 901 is made first, so the cancellation meets an order that
            // already has produced quantities.
            await Load(await Order(901), false, (202, "C121", 10));

            JObject answer = JObject.Parse(await repository.CancelProductionOrder("1", "901"));

            Assert.NotEqual("1", answer["MessageType"].ToString());
            // The refused cancellation leaves 901 at pending status 1.
            Assert.Equal(1, (await Order(901)).ProductionOrderStatusId);
        }

        [Fact]
        public async Task J10_IngredientsForEditedQuantities_AndTheEditSaved()
        {
            await SignIn();
            ProductionOrder order = await Order(901);
            // Only the local copy is edited; the edit reaches the server through the JSON sent to
            // the calculation and the save.
            order.SubProducts.First(p => p.SubProductId == 202).Quantity = 100;
            string json = JsonConvert.SerializeObject(new InfoSubProducts { SubProducts = order.SubProducts });

            // The fourth argument differs: with "True" the ingredients go down to raw material
            // 101, while with "False" the intermediate 201 is listed as it stands and shows too
            // little stock.
            JObject deep = JObject.Parse(await repository.CalculationProductionOrderIngredients("1", "2", "True", "True", json));
            JObject shallow = JObject.Parse(await repository.CalculationProductionOrderIngredients("1", "2", "True", "False", json));
            // The reload after saving must show the edited quantity of 100, ProducerId 2 and type
            // 1.
            JObject saved = JObject.Parse(await repository.UpdProductionOrderSuggested("1", "2", "1", "901", "2026-12-10", "0", order.Description, "2", "True", json));
            ProductionOrder after = await Order(901);

            var flour = JsonConvert.DeserializeObject<List<Ingredient>>(deep["ingredients"].ToString()).Single(i => i.RawMaterialId == 101);
            // Flour adds up over both sub-products: 100 × 0.08 × 0.6 = 4.8 for the edited 202 plus
            // 300 × 0.07 = 21 for 203, 25.8 in all.
            Assert.Equal(100 * 0.08m * 0.6m + 300 * 0.07m, flour.QuantityRequired);
            Assert.False(flour.IsNotEnoughInventory);
            var dough = JsonConvert.DeserializeObject<List<Ingredient>>(shallow["ingredients"].ToString()).Single(i => i.RawMaterialId == 201);
            Assert.True(dough.IsNotEnoughInventory);
            Assert.Equal("1", saved["MessageType"].ToString());
            Assert.Equal(100, after.SubProducts.First(p => p.SubProductId == 202).Quantity);
            Assert.Equal(2, after.ProducerId);
            Assert.Equal(1, after.ProductionOrderTypeId);
        }

        [Fact]
        public async Task J11_PartialLoadThenClose_MovesTheStock()
        {
            await SignIn();
            decimal flourBefore = await Stock(101, 2);

            // A partial load of 50 is followed by a closing load of 20 more of 202 plus 100 of
            // 203, so 202 totals 70 in batch C121.
            JObject partial = JObject.Parse(await Load(await Order(901), false, (202, "C121", 50)));
            JObject close = JObject.Parse(await Load(await Order(901), true, (202, "C121", 20), (203, "B121", 100)));
            ProductionOrder order = await Order(901);
            JObject report = JObject.Parse(await repository.ExportProductionOrderBatchDetailReport("1", "901"));

            Assert.Equal("1", partial["MessageType"].ToString());
            Assert.Equal("1", close["MessageType"].ToString());
            // Status 2 marks the order as closed after the closing load.
            Assert.Equal(2, order.ProductionOrderStatusId);
            Assert.Equal(70, order.SubProducts.First(p => p.SubProductId == 202).QuantityProduced);
            Assert.Equal(70, order.SubProducts.First(p => p.SubProductId == 202).Batches.Single().QuantityProduced);
            Assert.Equal(70, await Stock(202, 1, "C121"));
            Assert.Equal(100, await Stock(203, 1, "B121"));
            // Flour drops for both loads together: 70 × 0.08 × 0.6 = 3.36 for 202 and 100 × 0.07 =
            // 7 for 203, 10.36 in all.
            Assert.Equal(flourBefore - 70 * 0.08m * 0.6m - 100 * 0.07m, await Stock(101, 2));
            // The batch report is UTF-8 text with a tab between batch and quantity.
            Assert.Contains("C121\t70", System.Text.Encoding.UTF8.GetString(JsonConvert.DeserializeObject<byte[]>(report["FileStream"].ToString())));
        }

        [Fact]
        public async Task J11_CloseWithoutPartialLoads_BooksTheScannedTotalsOnce()
        {
            await SignIn();
            ProductionOrder order = await Order(901);
            // Every sub-product is marked 10 produced in batch X001 directly on the fetched order,
            // with no earlier partial loads.
            order.SubProducts.ForEach(p => { p.QuantityProduced = 10; p.Batches.Add(new DetailBatch { Batch = "X001", QuantityProduced = 10 }); });

            // Here the flag that Load sends as true is false and close is true; each product must
            // end with exactly 10 in stock, booked once.
            JObject close = JObject.Parse(await repository.CloseProductionOrder("1", "2", "1", "1", "True", "901",
                JsonConvert.SerializeObject(new InfoSubProducts { SubProducts = order.SubProducts }), false, true));

            Assert.Equal("1", close["MessageType"].ToString());
            Assert.Equal(10, await Stock(202, 1, "X001"));
            Assert.Equal(10, await Stock(203, 1, "X001"));
        }

        [Fact]
        public async Task J11_ShortageIsRefusedWithItsIngredients_AndChangesNothing()
        {
            await SignIn();
            decimal flourBefore = await Stock(101, 2);

            // Closing 902 with 200 of 204 needs more of raw material 104 than is in stock.
            JObject answer = JObject.Parse(await Load(await Order(902), true, (204, "P001", 200)));

            Assert.Equal("2", answer["MessageType"].ToString());
            var ingredients = JsonConvert.DeserializeObject<List<Ingredient>>(answer["Ingredients"].ToString());
            // Only 104 is flagged as short, and the refusal must leave flour, the 204 stock and
            // the order status as they were.
            Assert.Equal(new long[] { 104 }, ingredients.Where(i => i.IsNotEnoughInventory).Select(i => i.RawMaterialId));
            Assert.Equal(flourBefore, await Stock(101, 2));
            Assert.Equal(0, await Stock(204, 1));
            Assert.Equal(1, (await Order(902)).ProductionOrderStatusId);
        }

        [Fact]
        public async Task J11_CloseOfAnOrderNoLongerPendingOrIntoNoWarehouse_IsRefusedWithItsMessage()
        {
            await SignIn();
            decimal flourBefore = await Stock(101, 2);
            ProductionOrder pending = await Order(901);
            // With input warehouse 0 the load has nowhere to book the products.
            pending.WarehouseInputId = 0;

            // 903 is no longer pending, so closing it is refused with a message that names the
            // order.
            JObject closed = JObject.Parse(await Load(await Order(903), true, (203, "B071", 20)));
            JObject noWarehouse = JObject.Parse(await Load(pending, false, (202, "C121", 10)));

            Assert.Equal("3", closed["MessageType"].ToString());
            Assert.Contains("903", closed["Message"].ToString());
            Assert.Equal("3", noWarehouse["MessageType"].ToString());
            Assert.Equal(flourBefore, await Stock(101, 2));
            // Neither refusal booked any produced quantity on 901.
            Assert.Equal(0, (await Order(901)).SubProducts.Sum(p => p.QuantityProduced));
        }

        [Fact]
        public async Task J12_SuggestionForChosenBranches_SavedAsType3_AndExported()
        {
            await SignIn();

            JObject branches = JObject.Parse(await repository.GetUserSubsidiary());
            // Branches are passed as a comma-separated list of ids, here 2 and 3.
            JObject suggested = JObject.Parse(await repository.GetProductionOrderSuggested("2026-12-20", "2,3"));
            var info = JsonConvert.DeserializeObject<InfoSubProductsSuggested>(suggested["infoSubProductsSuggested"].ToString());
            // 204 is dropped from the lines to save, so the new order must hold only 202 and 203;
            // SubProductsToExport is left whole for the sheet.
            info.SubProducts.RemoveAll(p => p.SubProductId == 204);
            // The suggestion is saved as type "3", the type the following search filters on.
            JObject saved = JObject.Parse(await repository.SaveProductionOrderSuggested("1", "2", "2026-12-20", "3", "True",
                JsonConvert.SerializeObject(new InfoSubProducts { SubProducts = info.SubProducts })));
            // The search is limited to type 3 on the suggested day with status 1, so Single finds
            // only the order just created.
            JObject found = JObject.Parse(await repository.GetProductionOrders("1", "20", "1", "2", "3", "2026-12-20", "2026-12-20", "1"));
            JObject export = JObject.Parse(await repository.ExportProductionOrderSuggested("CEDIS Centro", "2026-12-20", "Almacén Producción CEDIS",
                "Sucursal Norte,Sucursal Sur", JsonConvert.SerializeObject(info.SubProductsToExport)));
            string sheet = System.Text.Encoding.UTF8.GetString(JsonConvert.DeserializeObject<byte[]>(export["FileStream"].ToString()));

            Assert.Equal(3, branches["subsidiaries"].Count());
            // Each suggested quantity sums the chosen branches, for example 90 + 110 = 200 for
            // 202.
            Assert.Equal(90 + 110, info.SubProducts.Single(p => p.SubProductId == 202).Quantity);
            Assert.Equal(160 + 200, info.SubProducts.Single(p => p.SubProductId == 203).Quantity);
            Assert.Equal("1", saved["MessageType"].ToString());
            ProductionOrder created = await Order((long)found["productionOrders"].Single()["Id"]);
            Assert.Equal(new long[] { 202, 203 }, created.SubProducts.Select(p => p.SubProductId));
            Assert.Contains("Sucursal Norte,Sucursal Sur", sheet);
            Assert.Contains("Pastel de chocolate", sheet);
        }

        [Fact]
        public async Task J13_SubProductEntry_AddsTheProductAndTakesItsIngredients()
        {
            await SignIn();
            decimal flourBefore = await Stock(101, 2);
            var scanned = new InfoSubProducts
            {
                SubProducts = new List<SubProduct> { new SubProduct { SubProductId = 203, Quantity = 50, QuantityProduced = 50,
                    Batches = new List<DetailBatch> { new DetailBatch { Batch = "E001", QuantityProduced = 50 } } } }
            };

            // Entering sub-product 203 directly books its batch and takes its ingredients in the
            // same call.
            JObject answer = JObject.Parse(await new InventoryRepository().EntryInventory("1", "2", "1", "False", JsonConvert.SerializeObject(scanned)));

            Assert.Equal("1", answer["MessageType"].ToString());
            Assert.Equal(50, await Stock(203, 1, "E001"));
            // 50 × 0.07 = 3.5 of flour is taken for the 50 units of 203.
            Assert.Equal(flourBefore - 50 * 0.07m, await Stock(101, 2));
        }

        [Fact]
        public async Task J13_SubProductEntryShortOfIngredients_IsRefused()
        {
            await SignIn();
            var scanned = new InfoSubProducts
            {
                SubProducts = new List<SubProduct> { new SubProduct { SubProductId = 202, Quantity = 10, QuantityProduced = 10,
                    Batches = new List<DetailBatch> { new DetailBatch { Batch = "E002", QuantityProduced = 10 } } } }
            };

            JObject answer = JObject.Parse(await new InventoryRepository().EntryInventory("1", "2", "1", "False", JsonConvert.SerializeObject(scanned)));

            // 202 needs intermediate 201, which is short, so the entry is refused with that
            // ingredient flagged and batch E002 stays empty.
            Assert.Equal("2", answer["MessageType"].ToString());
            Assert.Contains(JsonConvert.DeserializeObject<List<Ingredient>>(answer["Ingredients"].ToString()), i => i.RawMaterialId == 201 && i.IsNotEnoughInventory);
            Assert.Equal(0, await Stock(202, 1, "E002"));
        }
    }
}
