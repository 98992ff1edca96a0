/*
 * Records, per transfer detail, the quantity sent beside the quantity accepted, with product,
 * presentation, both costs and batch, as plain properties with no checks.
 */
namespace Evvitro.PO.Backend.Entities.Inventory
{
    public class AcceptedProduct
    {
        public long TransferDetailId { get; set; }
        public decimal Quantity { get; set; }
        public decimal AcceptedQuantity { get; set; }
        public long ProductId { get; set; }

        public long PresentationId { get; set; }

        public decimal TotalCostWithProfitMargin { get; set; }
        public decimal TotalCost { get; set; }
        public string Batch { get; set; }
    }
}
