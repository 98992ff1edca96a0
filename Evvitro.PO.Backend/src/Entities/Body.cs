/*
 * Holds one line item as plain settable properties: quantity, description, price, discount,
 * product and presentation ids, and customs data. There is no logic, so nothing here derives
 * Amount or TotalDiscounted from Quantity, UnitPrice and Discount, and whoever fills it must keep
 * them consistent.
 */
using System;

namespace Evvitro.PO.Backend.Entities
{
    public class Body
    {
        public decimal Quantity { get; set; }
        public string Description { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Amount { get; set; }
        public decimal Discount { get; set; }
        public decimal TotalDiscounted { get; set; }
        public string UnitOfMeasure { get; set; }
        public long SelectedProductId { get; set; }
        public long SelectedPresentationId { get; set; }
        /// <summary>
        /// Nullable, so a line can exist without a purchase order id.
        /// </summary>
        public Int32? PurchaseOrderId { get; set; }
        public string Custom { get; set; }
        public string CustomsClearanceNumber { get; set; }
        public DateTime? DateCustomsClearance { get; set; }
        public decimal ContentOfPresentation { get; set; }
    }
}
