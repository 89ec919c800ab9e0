/*
 * Plain data holder for one room's cleaning record on a date. It combines room, stay, guest-count
 * and reservation-line values. It has no logic, so callers fill and read every property directly.
 */
using System;

namespace GalvaRix.Model
{
    public class CleanRoom
    {
        public int SubItemId { get; set; }

        public string SubItemName { get; set; }

        public bool Dorm { get; set; }

        public int RoomId { get; set; }
        public string RoomName { get; set; }
        public short Sort { get; set; }

        public DateTime CleanDate { get; set; }
        public DateTime MarkClean{ get; set; }
        public DateTime CheckIn{ get; set; }
        public DateTime CheckOut { get; set; }
        public bool? Clean { get; set; }
        public byte LastAction { get; set; }
        public bool MarkedClean { get; set; }
        public bool Stay{ get; set; }
        public bool Arrive { get; set; }
        public bool Depart { get; set; }

        public int ReservationLineId { get; set; }

        public short Night { get; set; }
        public short OfNights { get; set; }
        public short Adults { get; set; }
        public short Children { get; set; }
        public short Infants { get; set; }
        public string Remark { get; set; }

        public short CleanId { get; set; }
    }
}
