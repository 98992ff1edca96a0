/*
 * Filter criteria for production order searches: a date range plus subsidiary, warehouse, type and
 * status ids held as strings, with no validation.
 */
using System;

namespace Evvitro.PO.Backend.Entities.ProductionOrders
{
    public class ProductionOrderFilters
    {
        public string SubsidiaryId { get; set; }
        public string WarehouseId { get; set; }
        public string ProductionOrderTypeId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string ProductionStatusId { get; set; }
    }
}
