/*
 * Search criteria for transfers; the dates are non-nullable, so unset ones equal
 * DateTime.MinValue.
 */
using System;

namespace Evvitro.PO.Backend.Entities.Inventory
{
    public class TransferFilters
    {
        public string Reference { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public string TransferStatusId { get; set; }
    }
}
