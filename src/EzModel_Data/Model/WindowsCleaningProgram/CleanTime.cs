/*
 * Pairs a room, clean id and reference type with a time value, all defaulting to zero.
 */
using System;

namespace GalvaRix
{
    public class CleanTime
    {
        public byte RefType { get; set; } = 0;

        public Int16 RoomId { get; set; } = 0;

        public Int16 CleanId { get; set; } = 0;

        public double Time { get; set; } = 0;
    }
}
