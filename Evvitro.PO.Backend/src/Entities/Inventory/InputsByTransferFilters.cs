/*
 * Search criteria for transfer inputs: a reference, a date range, and status, subsidiary and
 * warehouse ids held as strings rather than numbers.
 */
using System;

namespace Evvitro.PO.Backend.Entities.Inventory
{
    public class InputsByTransferFilters
    {
        public string Reference { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string TransferStatusId { get; set; }
        public string SubsidiarySourceId { get; set; }
        public string WarehouseSourceId { get; set; }
    }
}
