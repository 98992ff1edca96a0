namespace Evvitro.PO.Backend.Entities.Transfers
{
    /// <summary>
    /// Kind of transfer: TRASPASO is scanned by batch, TRANSPIEZAS is made piece by piece.
    /// </summary>
    public enum TransferType
    {
        TRASPASO = 1,
        TRANSPIEZAS = 4
    }
}
