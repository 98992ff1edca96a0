namespace Evvitro.PO.Backend.Entities
{
    /// <summary>
    /// Purchase order status whose documents print the received layout.
    /// </summary>
    public enum PurchaseOrderStatus
    {
        Enviada = 3
    }
}
