/*
 * Carries one room's cleaning state for a date together with what reception knows about it. That
 * covers the clean and mark-clean times, check-in and check-out, arrival, stay and departure
 * flags, and the reservation line with its night position and guest counts. Numbers and flags
 * start at zero or false, strings and dates at their type defaults. Clean is nullable, so a room
 * can be neither clean nor dirty.
 */
using System;

namespace GalvaRix
{
    public class CleaningRoom
    {
        public int SubItemId { get; set; } = 0;

        public string SubItemName { get; set; }

        public bool Dorm { get; set; } = false;

        public int RoomId { get; set; } = 0;

        public string RoomName { get; set; }

        public Int16 Sort { get; set; } = 0;

        public DateTime CleanDate { get; set; }

        public DateTime MarkClean { get; set; }

        public DateTime CheckIn { get; set; }

        public DateTime CheckOut { get; set; }

        public bool? Clean { get; set; }

        public byte LastAction { get; set; }

        public bool MarkedClean { get; set; } = false;

        public bool Stay { get; set; } = false;

        public bool Arrive { get; set; } = false;

        public bool Depart { get; set; } = false;

        public int ReservationLineId { get; set; } = 0;

        public Int16 Night { get; set; } = 0;

        public Int16 OfNights { get; set; } = 0;

        public Int16 Adults { get; set; } = 0;

        public Int16 Children { get; set; } = 0;

        public Int16 Infants { get; set; } = 0;

        public string Remark { get; set; }

        public Int16 CleanId { get; set; } = 0;
    }
}
