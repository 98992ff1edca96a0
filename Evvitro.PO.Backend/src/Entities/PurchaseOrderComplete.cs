/*
 * Bundles a purchase order with its order date, an electronic invoice flag and a current date.
 */
using System;

namespace Evvitro.PO.Backend.Entities
{
    public class PurchaseOrderComplete
    {
        public PurchaseOrder Order { get; set; }
        public DateTime OrderDate { get; set; } 
        public bool ElectronicInvoice { get; set; }
        public DateTime CurrentDate { get; set; }
    }
}
