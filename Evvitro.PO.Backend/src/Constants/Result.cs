/*
 * Simple carrier pairing a message text with an integer type code.
 */
namespace Evvitro.PO.Backend.Constants
{
    public class Result
    {
        public string mesage { get; set; }
        public int type { get; set; }

    }
}
