/*
 * Links a product to a presentation with a content amount, a barcode, a display name and a Default
 * flag.
 */
namespace Evvitro.PO.Backend.Entities.Inventory
{
    public class PresentationProduct
    {
        public long Id { get; set; }

        public long PresentationId { get; set; }

        public long ProductId { get; set; }

        public decimal Content { get; set; }

        public string Barcode { get; set; }

        public bool Default { get; set; }

        public string PresentationName { get; set; }
    }
}
