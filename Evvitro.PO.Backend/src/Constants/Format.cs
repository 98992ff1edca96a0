/*
 * Shared numeric format strings for rendering quantities and stock as text.
 */
namespace Evvitro.PO.Backend.Constants
{
    public static class Format
    {
        public const string FORMAT_QUANTITY = "#,##0.##########";
        public const string FORMAT_STOCK = "0.00";
    }
}
