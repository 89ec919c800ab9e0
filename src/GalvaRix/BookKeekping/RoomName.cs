/*
 * Data holder for a room's name, sort order and cleaning state on a date; CleanId and Clean are
 * nullable.
 */
using System;

using GalvaRix;

namespace GalvaRix.Model
{
    public class RoomName
    {
        public int SubItemId { get; set; }
        public short RoomId { get; set; }
        public DateTime CleanDate { get; set; }
        public short? CleanId { get; set; }
        public bool? Clean { get; set; }
        public string Name { get; set; }
        public short Sort { get; set; }
    }
}
