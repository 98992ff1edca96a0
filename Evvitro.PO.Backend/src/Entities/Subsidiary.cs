/*
 * Pairs a subsidiary's id with its name.
 */
using System.ComponentModel.DataAnnotations;

namespace Evvitro.PO.Backend.Entities
{
    public class Subsidiary
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
