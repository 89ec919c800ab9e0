/*
 * Rooms keeps the report's rooms in a dictionary keyed by sub-item id and room id. RoomKey gives
 * that dictionary value equality and a hash over both ids, so two keys built from the same pair
 * find the same Room. The indexer turns a failed lookup into null instead of an exception.
 */
using System.Collections.Generic;

namespace GalvaRix
{
    public class Rooms
    {
        public Dictionary<RoomKey, Room> ListOfRooms { get; set; }

        public Room this[RoomKey Key]
        {
            get
            {
                // Any exception, such as a missing key or an unset dictionary, yields null.
                try { return ListOfRooms[Key]; } catch { }
                return null;
            }
        }
    }

    public class RoomKey
    {
        private readonly int _SubItemId;
        private readonly int _RoomId;

        public RoomKey(int SubItemId, int RoomId)
        {
            _SubItemId = SubItemId;
            _RoomId = RoomId;
        }

        public int SubItemId
        {
            get
            {
                return _SubItemId;
            }
        }

        public int RoomId
        {
            get
            {
                return _RoomId;
            }
        }

        public override bool Equals(object Obj)
        {
            RoomKey Key = (RoomKey)Obj;
            if (Key.SubItemId != SubItemId) return false;
            if (Key.RoomId != RoomId) return false;
            return true;
        }

        public override int GetHashCode()
        {

            // Example: SubItemId 2 and RoomId 5 give (713 + 2) * 31 + 5 = 22170.
            return ((unchecked(23 * 31) + (SubItemId)) * 31) + RoomId;
        }
    }
}
