/*
 * Permission record with a short identifier, description text and a short permission type id.
 */
namespace Evvitro.PO.Backend.Entities.Admin
{
    public class Permission
    {
        public short Id { get; set; }
        public string Description { get; set; }
        public short PermissionTypeId { get; set; }
    }
}
