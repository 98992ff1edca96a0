namespace Evvitro.PO.Backend.Entities.Transfers
{
    /// <summary>
    /// Status of a saved transfer draft: still being edited, or a send that failed.
    /// </summary>
    public enum TransferHeaderStatus
    {
        BORRADOR = 11,
        ERROR = 12
    }
}
