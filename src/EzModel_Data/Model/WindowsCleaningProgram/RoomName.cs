/*
 * Holds a room's name and sort byte for a sub-item, with its clean date, optional clean id and
 * clean flag.
 */
using System;

namespace GalvaRix
{
    public class RoomName
    {
        public int SubItemId { get; set; }

        public Int16 RoomId { get; set; } = 0;

        public DateTime CleanDate { get; set; }

        public Int16? CleanId { get; set; }

        public bool? Clean { get; set; }

        public string Name { get; set; }

        public Byte Sort { get; set; } = 0;
    }
}
