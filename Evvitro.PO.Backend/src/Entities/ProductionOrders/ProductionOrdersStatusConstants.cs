namespace Evvitro.PO.Backend.Entities.ProductionOrders
{
    /// <summary>
    /// Production order status ids; 2 is closed and 3 cancelled.
    /// </summary>
    public enum ProductionOrdersStatusConstants
    {
        Pending = 1
    }
}
