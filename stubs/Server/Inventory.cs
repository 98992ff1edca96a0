// Stand-in of the company server: inventory adjustments (stock, cost check, entries and exits)
// and the reports computed from the stock and its movements: stock by batch, production orders,
// transfers and the cardex.
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    public static class Inventory
    {
        public static void Register(Dictionary<string, Handler> handlers)
        {
            handlers["ProductionOrderApp/GetCurrentInventoryByProductAndWarehouse"] = GetCurrentInventoryByProductAndWarehouse;
        }

        /// <summary>Stock in base units of a product in a warehouse: of one batch, or of all when none is given.</summary>
        private static object GetCurrentInventoryByProductAndWarehouse(Request r)
        {
            Product product = r.Store.Product(r.Long("productId"));
            if (product == null)
                return Reply.Fail("El producto no existe.");
            string batch = r["batch"].Trim();
            decimal stock = r.Store.StockOf(r.Long("warehouseId"), product.Id, batch == "" ? null : batch);
            return Reply.Ok(new { Stock = stock, product.UnitOfMeasureId, UnitOfMeasureName = product.UnitOfMeasure });
        }
    }
}
