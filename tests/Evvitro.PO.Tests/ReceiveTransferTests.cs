/*
 * Receives transfers at branch 2 and resolves the resulting returns at branch 1 through the static
 * Repository, Send, Grid and Today imported from TransferTests. The tests switch sign-in between
 * the receiving user and the default user, because a short acceptance at the branch opens a
 * devolution that is listed, restocked or written off only at the source. Checks cover the status
 * description, stock per batch and the devolution lists. The tests rest on seeded transfer 1 with
 * reference 1-3-1 and on the seeded stock levels.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evvitro.PO.Backend.Entities.Inventory;
using Evvitro.PO.Backend.Entities.Transfers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Evvitro.PO.Tests.TransferTests;

namespace Evvitro.PO.Tests
{
    /// <summary>J17 receiving transfers and J18 returns, as InputsByTransfer, InputByTransferDetail, Devolutions and DevolutionDetail call TransferRepository.</summary>
    public class ReceiveTransferTests : ServerTest
    {
        private static async Task<Transfer> Received(string id)
        {
            // Transfers are fetched as branch "2", the receiving side.
            return JsonConvert.DeserializeObject<Transfer>(JObject.Parse(await Repository.GetTransferById(id, "2"))["Transfer"].ToString());
        }

        /// <summary>The accepted lines as InputByTransferDetail.GetBodies sends them, taking the accepted quantity of each product.</summary>
        private static Task<string> Accept(Transfer transfer, Dictionary<long, decimal> accepted, string note = "")
        {
            // Each line is accepted in full unless the dictionary, keyed by ProductId, gives a
            // smaller accepted quantity; the line's TotalCost is sent as
            // TotalCostWithProfitMargin.
            var bodies = transfer.TransferDetails.Select(d => new AcceptedProduct
            {
                TransferDetailId = d.Id, Quantity = d.Quantity, AcceptedQuantity = accepted.TryGetValue(d.ProductId, out decimal q) ? q : d.Quantity,
                ProductId = d.ProductId, PresentationId = d.PresentationId, TotalCostWithProfitMargin = d.TotalCost, Batch = d.Batch
            });
            return Repository.AcceptTransfer("2", transfer.Id.ToString(), Today, note, JsonConvert.SerializeObject(bodies));
        }

        private static async Task<JObject> List(string status, string origin = "0", string reference = "")
        {
            // The list covers page 1 of 20 rows for branch "2", from the first of December up to
            // Today, filtered by status, origin and reference.
            return JObject.Parse(await Repository.GetTransfersReceived("1", "20", "2", "2026-12-01", Today, reference, status, origin, "0"));
        }

        [Fact]
        public async Task J17_ReceivedList_AcceptAll_AndRefusesOneNoLongerInProcess()
        {
            await SignIn("norte", "norte123", 2, "Sucursal Norte");
            JObject origins = JObject.Parse(await Repository.GetTargetSubsidiariesBySourceSubsidiary(2, false, false));

            // Status "-1" from origin 1 lists what is still pending, which is only transfer 1.
            JObject pending = await List("-1", "1");
            JObject byReference = await List("0", reference: "1-3-1");
            Transfer transfer = await Received("1");
            JObject accepted = JObject.Parse(await Accept(transfer, new Dictionary<long, decimal>()));
            // Accepting the same transfer a second time must be refused, since it is no longer in
            // process.
            JObject again = JObject.Parse(await Accept(transfer, new Dictionary<long, decimal>()));

            Assert.Equal("CEDIS Centro", origins["subsidiaries"].Single()["Name"].ToString());
            Assert.Equal(new long[] { 1 }, pending["receivedTransfers"].Select(t => (long)t["Id"]));
            Assert.Single(byReference["receivedTransfers"]);
            Assert.Equal("1", accepted["MessageType"].ToString());
            Assert.NotEqual("1", again["MessageType"].ToString());
            Assert.Equal("Exitosa", (await Received("1")).StatusDescription);
            // Stock of 202 in batch L001 rises from 30 by the 40 received, to 70.
            Assert.Equal(30 + 40, await Stock(202, 3, "L001"));
            Assert.Equal(40 + 5 * 10, await Stock(203, 3));
            // Once transfer 1 is accepted, no pending transfer remains.
            Assert.Empty((await List("-1"))["receivedTransfers"]);
        }

        [Fact]
        public async Task J17_AcceptShort_OpensAReturnAtTheSource()
        {
            await SignIn("norte", "norte123", 2, "Sucursal Norte");

            // Accepting 30 of the 40 units of 202 leaves 10 unaccepted, which become a return
            // carrying the note.
            JObject accepted = JObject.Parse(await Accept(await Received("1"), new Dictionary<long, decimal> { { 202, 30 } }, "Llegaron 10 aplastadas"));
            // Returns are listed at the source, so the test signs in there and then back at the
            // branch to read the transfer's status.
            await SignIn();
            JObject returns = JObject.Parse(await Repository.GetDevolutions("1", "20", "1"));

            Assert.Equal("1", accepted["MessageType"].ToString());
            await SignIn("norte", "norte123", 2, "Sucursal Norte");
            Assert.Equal("Aceptada con devoluciones", (await Received("1")).StatusDescription);
            // Only the 30 accepted units are added to the 30 already in stock.
            Assert.Equal(30 + 30, await Stock(202, 3, "L001"));
            var devolution = JsonConvert.DeserializeObject<List<Devolution>>(returns["receivedDevolutions"].ToString()).Single();
            Assert.Equal("1-3-1", devolution.TransferReference);
            Assert.Equal("Llegaron 10 aplastadas", devolution.Description);
            Assert.Equal(10, devolution.DevolutionDetails.Single().Quantity);
        }

        [Fact]
        public async Task J17_Reject_PutsTheGoodsBackAtTheSource()
        {
            await SignIn();
            // A new transfer of 20 flour is sent from the source before switching to the branch.
            JObject sent = await Send(await Grid(("HARIN", "", 20)));
            await SignIn("norte", "norte123", 2, "Sucursal Norte");

            JObject rejected = JObject.Parse(await Repository.RejectTransfer("2", sent["Id"].ToString(), Today));

            Assert.Equal("1", rejected["MessageType"].ToString());
            Assert.Equal("Rechazada", (await Received(sent["Id"].ToString())).StatusDescription);
            // After the rejection the goods are back at the source, and the branch holds only its
            // earlier 50.
            Assert.Equal(500, await Stock(101, 1));
            Assert.Equal(50, await Stock(101, 3));
        }

        [Fact]
        public async Task J18_Returns_BackIntoStockOrWrittenOffByReason()
        {
            await SignIn();
            JObject sent = await Send(await Grid(("BOLIL", "L002", 50)));
            await SignIn("norte", "norte123", 2, "Sucursal Norte");
            // Accepting 35 of the 40 conchas leaves a return of 5, and accepting 20 of the 50
            // bolillos leaves a return of 30.
            await Accept(await Received("1"), new Dictionary<long, decimal> { { 202, 35 } });
            await Accept(await Received(sent["Id"].ToString()), new Dictionary<long, decimal> { { 203, 20 } });
            await SignIn();

            JObject list = JObject.Parse(await Repository.GetDevolutions("1", "20", "1"));
            var returns = JsonConvert.DeserializeObject<List<Devolution>>(list["receivedDevolutions"].ToString());
            // The two returns are told apart by the transfer they came from.
            Devolution conchas = returns.Single(d => d.TransferId == 1), bolillos = returns.Single(d => d.TransferId != 1);
            JObject detail = JObject.Parse(await Repository.GetDevolutionById(conchas.Id.ToString(), "1"));
            Devolution.DevolutionDetail line = JsonConvert.DeserializeObject<Devolution>(detail["Devolution"].ToString()).DevolutionDetails.Single();
            // Five units of the conchas return go back into stock, with the line's cost included.
            string back = JsonConvert.SerializeObject(new[] { new ReturnedProduct { Id = line.Id, Quantity = line.Quantity, ReturnedQuantity = 5, ProductId = line.ProductId, PresentationId = line.PresentationId, TotalCost = line.TotalCost, Batch = line.Batch } });
            JObject restocked = JObject.Parse(await Repository.AddInventoryForDevolution("1", conchas.Id.ToString(), Today, back));
            Devolution.DevolutionDetail other = bolillos.DevolutionDetails.Single();
            // The whole bolillos return is written off under reason "4", without a cost.
            string writeOff = JsonConvert.SerializeObject(new[] { new ReturnedProduct { Id = other.Id, Quantity = other.Quantity, ReturnedQuantity = other.Quantity, ProductId = other.ProductId, PresentationId = other.PresentationId, Batch = other.Batch } });
            JObject writtenOff = JObject.Parse(await Repository.ReturnByReason("1", bolillos.Id.ToString(), "4", Today, writeOff));
            JObject after = JObject.Parse(await Repository.GetDevolutions("1", "20", "1"));

            Assert.Equal(2, returns.Count);
            Assert.Equal(5, line.Quantity);
            Assert.Equal("L001", line.Batch);
            Assert.Equal("1", restocked["MessageType"].ToString());
            // The 5 restocked units return to batch L001 at the source.
            Assert.Equal(200 + 5, await Stock(202, 1, "L001"));
            Assert.Equal("1", writtenOff["MessageType"].ToString());
            Assert.Contains("merma", writtenOff["Message"].ToString());
            // Source stock of L002 stays 50 lower, because the written-off units never come back.
            Assert.Equal(500 - 50, await Stock(203, 1, "L002"));
            // Both returns are resolved, so the source has none left to handle.
            Assert.Empty(after["receivedDevolutions"]);
        }
    }
}
