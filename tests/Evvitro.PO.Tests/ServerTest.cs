using System;
using System.Threading.Tasks;
using Evvitro.PO.Backend;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Repositories;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;

namespace Evvitro.PO.Tests
{
    /// <summary>
    /// Starts the stand-in server with fresh state for each test and points Context at it, as
    /// Login does with the server setting.
    /// </summary>
    public abstract class ServerTest : IDisposable
    {
        private readonly WebApplication server;

        protected ServerTest()
        {
            server = Server.ServerApp.Start(out string address);
            Context.SetServer(address);
        }

        /// <summary>Signs in as Login does and chooses a branch as SubsidiaryMenu does.</summary>
        protected static async Task SignIn(string user = "admin", string password = "admin123", long branchId = 1, string branchName = "CEDIS Centro")
        {
            var users = new UserRepository();
            string json = await users.RequestLogin(user, password);
            if (!users.LoginStatus(json))
                throw new InvalidOperationException("Sign-in refused");
            users.FillUserAccess(json);
            Context.Subsidiary = new Subsidiary { Id = branchId, Name = branchName };
        }

        /// <summary>Stock as Adjustment reads it: of one batch, or of every batch when batch is "".</summary>
        protected static async Task<decimal> Stock(long productId, long warehouseId, string batch = "")
        {
            JObject answer = JObject.Parse(await new InventoryRepository().GetCurrentInventoryByProductAndWarehouse(productId.ToString(), warehouseId.ToString(), batch));
            return (decimal)answer["Stock"];
        }

        public void Dispose()
        {
            server.StopAsync().GetAwaiter().GetResult();
        }
    }
}
