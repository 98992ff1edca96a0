/*
 * Pairs a production order type id with its description text.
 */
namespace Evvitro.PO.Backend.Entities.ProductionOrders
{
    public class ProductionOrderType
    {
        public long Id { get; set; }
        public string Description { get; set; }
    }
}
