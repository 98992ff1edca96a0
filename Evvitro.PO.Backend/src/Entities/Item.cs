/*
 * Holds an item's id, name and checked flag, set by either constructor or through the properties.
 */
namespace Evvitro.PO.Backend.Entities
{
    public class Item
    {
        public Item(long id)
        {
            this.Id = id;
        }

        public Item()
        {
        }

        public long Id { get; set; }
        public string Name { get; set; }
        public bool IsChecked { get; set; }
    }
}
