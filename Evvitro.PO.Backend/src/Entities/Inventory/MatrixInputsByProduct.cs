/*
 * Groups a product id with its list of inputs.
 */
using System.Collections.Generic;

namespace Evvitro.PO.Backend.Entities.Inventory
{
    public class MatrixInputsByProduct
    {
        public long ProductId { get; set; }
        public List<Input> ListInput { get; set; }

        public MatrixInputsByProduct()
        {
            // Empty rather than null, so Add works at once.
            ListInput = new List<Input>();
        }
    }
}
