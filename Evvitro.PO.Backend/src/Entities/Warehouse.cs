/*
 * Pairs a warehouse id with its name.
 */
using System.ComponentModel.DataAnnotations;

namespace Evvitro.PO.Backend.Entities
{
    public class Warehouse
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
