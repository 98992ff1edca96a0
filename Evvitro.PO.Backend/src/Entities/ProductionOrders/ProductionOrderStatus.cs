/*
 * Pairs a production order status id with its description text.
 */
namespace Evvitro.PO.Backend.Entities.ProductionOrders
{
    public class ProductionOrderStatus
    {
        public long Id { get; set; }
        public string Description { get; set; }
    }
}
