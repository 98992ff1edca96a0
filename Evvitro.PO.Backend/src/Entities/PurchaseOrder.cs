/*
 * Models a purchase order as a plain data holder: subsidiary, warehouse, target subsidiary,
 * supplier and issuer fields, a status code, a total and a list of detail lines. Two read-only
 * properties derive text from the stored values: a dash-joined reference and a display label for
 * the status code. Both are computed on each read, so they follow any later change to those
 * properties.
 */
using System;
using System.Collections.Generic;

namespace Evvitro.PO.Backend.Entities
{
    public class PurchaseOrder
    {
        public int Id { get; set; }

        public int SubsidiaryId { get; set; }

        public string SubsidiaryName { get; set; }

        public long WarehouseId { get; set; }

        public string WarehouseName { get; set; }

        public int TargetSubsidiaryId { get; set; }

        public string TargetSubsidiaryName { get; set; }

        public int SupplierId { get; set; }

        public string SupplierName { get; set; }

        public string SupplierLegalNumber { get; set; }

        public string SupplierStreet { get; set; }

        public string SupplierState { get; set; }

        public string SupplierCity { get; set; }

        public string SupplierSuburb { get; set; }

        public int DepartmentId { get; set; }

        public DateTime PurchaseOrderDate { get; set; }

        public Int16 Status { get; set; }

        public int IssuerUserId { get; set; }

        public string IssuerUserName { get; set; }

        public string ReceiverUserName { get; set; }

        public List<PurchaseOrderDetail> PurchaseOrderDetails { get; set; }

        public long DocumentId { get; set; }

        public string LegalNumber { get; set; }

        public string SubsidiaryLegalNumber { get; set; }

        public string SubsidiaryLegalName { get; set; }

        public string SubsidiaryBussinesName { get; set; }

        public string SubsidiaryStreet { get; set; }

        public string SubsidiaryState { get; set; }

        public string SubsidiaryCity { get; set; }

        public string SubsidiarySuburb { get; set; }

        public decimal TotalPurchase { get; set; }

        public string InternalCode { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Starts the detail list empty so lines can be added right after construction; the public
        /// setter can still replace it, including with null.
        /// </summary>
        public PurchaseOrder()
        {
            PurchaseOrderDetails = new List<PurchaseOrderDetail>();
        }

        /// <summary>
        /// Joins the subsidiary, warehouse and order ids with dashes, e.g. SubsidiaryId 3,
        /// WarehouseId 12 and Id 45 give "3-12-45".
        /// </summary>
        public string Reference
        {
            get { return string.Format("{0}-{1}-{2}", SubsidiaryId, WarehouseId, Id); }
        }

        public string SStatus
        {
            get {
                // Only codes 1 to 4 have a label. Any other value, 0 included, falls through to
                // the last branch and returns a single space.
                if (Status == 1)
                {
                    return "En proceso";
                }
                else if (Status == 2)
                {
                    return "Rechazadas";
                }
                else if (Status == 3)
                {
                    return "Exitosas";
                }
                else if (Status == 4)
                {
                    return "Canceladas";
                }
                else
                {
                    return " ";
                }
            }
        }

    }
}
