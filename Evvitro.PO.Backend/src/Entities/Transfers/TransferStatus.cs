namespace Evvitro.PO.Backend.Entities.Transfers
{
    /// <summary>
    /// Status of a transfer header. Draft is below every saved status; PAR_SIN_ENVIAR marks a
    /// draft that was saved and not sent yet.
    /// </summary>
    public enum TransferStatus
    {
        Draft = 0,
        Pended = 1,
        PAR_SIN_ENVIAR = 10
    }
}
