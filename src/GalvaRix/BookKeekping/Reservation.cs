/*
 * Data holder for a reservation's item, sub-item, room, order and status values, with no logic.
 */
using GalvaRix;

namespace GalvaRix.Model
{
    public class Reservation
    {
        public short ItemId { get; set; }
        public int SubItemId { get; set; }
        public int RoomId { get; set; }
        public byte Status { get; set; }
        public short LineStatus { get; set; }
        public int OrderId { get; set; }        
    }
}
