/*
 * Loads the rooms of one item from the database on first access and serves them from a dictionary
 * keyed by room id. Neither Rooms nor the indexer reloads after the first fill.
 */
namespace GalvaRix
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using EZCommon;

    public class CRoomsList
    {

        private BCDBInterface _DBInterface;

        private Dictionary<short, EZCommon.CRoom> _Rooms;

        private short _iItemId;

        public CRoomsList(BCDBInterface a_DBInterface, short a_iItemId)
        {

            _DBInterface = a_DBInterface;
            _iItemId = a_iItemId;
        }

        public List<CRoom> Rooms
        {

            get
            {

                if (_Rooms == null)
                {
                    Fill();
                }

                return _Rooms.Values.ToList();
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a room id that is not in the loaded data.
        /// </summary>
        public CRoom this[short iRoomId]
        {
            get
            {
                if (_Rooms == null)
                {
                    Fill();
                }

                return _Rooms[iRoomId];
            }
        }

        /// <summary>
        /// A duplicate iRoomId makes Dictionary.Add throw. _Rooms is then already non-null and
        /// partly filled, so later accesses do not retry.
        /// </summary>
        private void Fill()
        {
            _Rooms = new Dictionary<short, CRoom>();
            foreach (DataRow dr in _DBInterface.dsRooms(_iItemId).Tables[0].Rows)
            {
                CRoom room = new CRoom();

                room.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                room.iSubItemId = Convert.ToInt16(dr["iSubItemId"]);
                room.sRoomName = dr["sDesc"].ToString();

                _Rooms.Add(room.iRoomId, room);
            }
        }

    }
}
