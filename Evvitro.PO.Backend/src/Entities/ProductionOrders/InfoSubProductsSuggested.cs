/*
 * Holds SubProducts and SubProductsToExport; the constructor creates both lists empty, so callers
 * can add items without null checks.
 */
using System.Collections.Generic;

namespace Evvitro.PO.Backend.Entities.ProductionOrders
{
    public class InfoSubProductsSuggested
    {
        public InfoSubProductsSuggested()
        {
            SubProducts = new List<SubProduct>();
            SubProductsToExport = new List<SubProduct>();
        }
        public List<SubProduct> SubProducts { get; set; }
        public List<SubProduct> SubProductsToExport { get; set; }
    }
}
