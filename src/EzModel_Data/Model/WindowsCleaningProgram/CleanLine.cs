/*
 * Links a room and date to a line status and clean id, both defaulting to 0.
 */
using System;

namespace GalvaRix
{
    public class CleanLine
    {
        public Int16 RoomId { get; set; }

        public DateTime Date { get; set; }

        public byte LineStatus { get; set; } = 0;

        public Int16 CleanId { get; set; } = 0;
    }
}
