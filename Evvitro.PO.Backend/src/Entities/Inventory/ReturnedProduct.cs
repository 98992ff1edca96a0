/*
 * Records a returned item: product, presentation and batch, the original and returned quantities,
 * and a total cost.
 */
namespace Evvitro.PO.Backend.Entities.Inventory
{
    public class ReturnedProduct
    {
        public long Id { get; set; }

        public decimal Quantity { get; set; }

        public decimal ReturnedQuantity { get; set; }

        public long ProductId { get; set; }

        public long PresentationId { get; set; }

        public decimal TotalCost { get; set; }

        public string Batch { get; set; }
    }
}
