/*
 * Values start at 1, so default(TransferTypes), which is 0, has no name.
 */
namespace Evvitro.PO.Backend.Entities.Transfers
{
    public enum TransferTypes
    {
        OrdenProduccion = 1,
        PuntosReorden = 2,
        PortalWeb = 3,
        App = 4
    }
}
