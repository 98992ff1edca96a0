/*
 * Wraps a single sub-product list, which starts null because nothing initializes it.
 */
using System.Collections.Generic;

namespace Evvitro.PO.Backend.Entities.ProductionOrders
{
    public class InfoSubProducts
    {
        public List<SubProduct> SubProducts { get; set; }
    }
}
