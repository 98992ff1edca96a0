/*
 * Holds one batch-tagged line of product, presentation, quantity and unit price as plain
 * properties, with no logic.
 */
using System;

namespace Evvitro.PO.Backend.Entities.Inventory
{
    public class Body
    {
        public String Batch { get; set; }

        public decimal Quantity { get; set; }
        public long SelectedProductId { get; set; }
        public long SelectedPresentationId { get; set; }

        public decimal UnitPrice { get; set; }
    }
}
