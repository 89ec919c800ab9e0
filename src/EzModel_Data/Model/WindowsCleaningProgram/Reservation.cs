/*
 * Identifies a reservation line by item, sub-item, room and order ids, with two status bytes.
 */
using System;

namespace GalvaRix
{
    public class Reservation
    {
        public Int16 ItemId { get; set; }

        public Int16 SubItemId { get; set; }

        public Int32 RoomId { get; set; }

        public byte Status { get; set; }

        public byte LineStatus { get; set; }

        public Int32 OrderId { get; set; }
    }
}
