/*
 * Plain holder for a sub-item's id, name and Dorm flag.
 */
namespace GalvaRix
{
    public class SubItem
    {
        public int SubItemId { get; set; }

        public string SubItemName { get; set; }

        public bool Dorm { get; set; }
    }
}
