/*
 * Pairs a producer's integer id with its description text.
 */
namespace Evvitro.PO.Backend.Entities.ProductionOrders
{
    public class Producer
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }
}
