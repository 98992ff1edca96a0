/*
 * Catalogue entry with a code and description; company and person are independent flags, so both
 * may be true.
 */
namespace Evvitro.PO.Backend.Entities.ElectronicInvoice
{
    public class cfdiReason
    {
        public int id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        public bool company { get; set; }
        public bool person { get; set; }
    }
}
