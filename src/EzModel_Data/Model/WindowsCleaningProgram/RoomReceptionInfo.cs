/*
 * Holds a room's last reception action and its mark-clean, check-in and check-out times.
 */
using System;

namespace GalvaRix
{
    public class RoomReceptionInfo
    {
        public byte LastAction { get; set; } = 0;

        public DateTime MarkClean { get; set; }

        public DateTime CheckIn { get; set; }

        public DateTime CheckOut { get; set; }

        public Int16 RoomId { get; set; } = 0;
    }
}
