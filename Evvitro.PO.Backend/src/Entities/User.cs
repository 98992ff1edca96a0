/*
 * Holds a user's account data: id, user name, password text, client id, a boolean Status, display
 * name, administrator flag and email.
 */
using System.ComponentModel.DataAnnotations;

namespace Evvitro.PO.Backend.Entities
{
    public class User
    {
        public long Id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public long ClientId { get; set; }
        public bool Status { get; set; }
        public string Name { get; set; }
        public bool Administrator { get; set; }
        public string Email { get; set; }
    }
}
