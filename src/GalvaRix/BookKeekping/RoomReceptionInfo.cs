/*
 * Data holder for one room's last action and its clean-mark, check-in and check-out times.
 */
using System;

namespace GalvaRix.Model
{
    public class RoomReceptionInfo
    {
        public byte LastAction { get; set; }
        public DateTime MarkClean { get; set; }
        public DateTime CheckIn { get; set; }
        public DateTime CheckOut { get; set; }
        public short RoomId{ get; set; }
    }
}
