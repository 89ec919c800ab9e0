/*
 * Builds a cleaning report for one item and branch over a date range. The report holds the list of
 * days, the cleaning types, the cleaners, and a dictionary of rooms and activities, each with one
 * date slot per day. Report first assembles the rooms through ListOfRooms, which joins room names,
 * sub-items and reception info, drops some reserved rooms in day mode, and works out each room's
 * clean state with IsClean and MarkedClean. It then lays occupancy, checkout, automatic and manual
 * cleaning rows over those rooms, and GetCleanTime supplies the configured durations. Some lookups
 * are loaded once and cached in fields, while others query the data link on every access.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static EZCommon.dt;
using static System.Convert;
using EZCommon;

namespace GalvaRix
{
    /// <summary>
    /// An instance is bound to one item, branch and range. The cached lists below are filled on
    /// first use and reused for the life of the instance, so a new instance is needed to see
    /// changed data.
    /// </summary>
    public class Cleanings
    {
        /// <summary>
        /// _ItemBranchId is passed only to the room names and sub-items queries; every other query
        /// uses _ItemId alone or with the range.
        /// </summary>
        private readonly short _ItemId;
        private readonly short _ItemBranchId;
        private readonly DateTime _Start;
        private readonly DateTime _End;
        /// <summary>
        /// Chooses between the single-day path, which only works on date slot 0, and the multi-day
        /// path, which picks the slot from each row's date.
        /// </summary>
        private readonly ePeriod_t _Period;
        private readonly BCDBInterface _Datalink;

        /// <summary>
        /// Filled on first use by CleanTimes; null means not loaded yet.
        /// </summary>
        private List<CleanTime> _CleanTimes;
        /// <summary>
        /// Null until MarkCleanRooms reads the parameter once.
        /// </summary>
        private bool? _MarkCleanRooms;
        private List<Tuple<short, string>> _TypesOfCleanings;
        private List<Tuple<short, string>> _ListOfCleaners;

        /// <summary>
        /// Cached by RoomNames. CleanedRooms edits these objects in place, so its updates build up
        /// on the cached list.
        /// </summary>
        private List<RoomName> _RoomNames;
        /// <summary>
        /// Cached by Activities. The same Room objects go into every report this instance builds,
        /// so values written into their date slots by one Report call are still there for the next.
        /// </summary>
        private List<Room> _Activities;

        /// <summary>
        /// Only stores the arguments; no data is read until Report or a lookup property is used.
        /// </summary>
        public Cleanings( BCDBInterface Datalink, short ItemId, short ItemBranchId, DateTime Start, DateTime End, ePeriod_t Period )
        {
            _Datalink = Datalink;
            _ItemId = ItemId;
            _ItemBranchId = ItemBranchId;
            _Start = Start;
            _End = End;
            _Period = Period;
        }

        /// <summary>
        /// Each get builds a fresh report and runs its queries again, apart from the cached
        /// lookups. Rooms is filled before any rows are read, because every later loop finds its
        /// target through CR.Rooms. Automatic cleaning rows are applied before manual ones, so
        /// manual rows get the last word on a slot.
        /// </summary>
        public CleningReport Report
        {
            get
            {
                CleningReport CR = new CleningReport();
                // The clean icon is shown only when the parameter is on, the period is a single
                // day, and _Start has the same short date string as Now().
                CR.ShowRoomCleanIcon = MarkCleanRooms && _Period == ePeriod_t.Day && _Start.ToShortDateString() == Now().ToShortDateString();
                CR.CleanTypes = TypesOfCleanings;
                CR.Cleaners = ListOfCleaners;
                CR.Days = ListOfDays;
                CR.Rooms = ListOfRooms;

                // Occupancy rows set Arrive or Stay, the guest counts and the remark on each room;
                // checkouts then tie reservation lines to rooms. Both happen only for a single-day
                // period.
                if ( _Period == ePeriod_t.Day )
                {
                    DataRowCollection RCkIn = _Datalink.dsCleaningsReservations( _ItemId, _Start ).Tables[ 0 ].Rows;

                    foreach ( DataRow R in RCkIn )
                    {
                        short ItemId = ToInt16( R[ "iItemId" ] );
                        int ReservationsLineId = ToInt32( R[ "iReservationsLineId" ] );
                        int SubItemId = ToInt32( R[ "iSubItemId" ] );
                        int RoomId = ToInt32( R[ "iRoomId" ] );
                        short Adults = ToInt16( R[ "iAdults" ] );
                        short Children = ToInt16( R[ "iChilds" ] );
                        short Infants = ToInt16( R[ "iInfants" ] );
                        bool Arrive = ToBoolean( R[ "bCheckIn" ] );
                        string Remark = null;

                        // Arrivals combine the reservation remark with the operation remark; other
                        // rows carry only the operation remark.
                        if ( Arrive == true )
                        {
                            Remark = R[ "sRemark" ].ToString();
                            string Remark2 = "";
                            // Any exception while reading sOperationRemark2 is swallowed, which
                            // leaves Remark2 empty.
                            try
                            {
                                Remark2 = R[ "sOperationRemark2" ].ToString();
                                if ( Remark2 == null )
                                {
                                    Remark2 = "";
                                }
                            }
                            catch { }
                            // The separator is added only when both parts are non-blank. For
                            // example, remarks "A" and "B" give "A  <br />B", while "A" and ""
                            // give just "A".
                            if ( Remark.Trim() != "" && Remark2.Trim() != "" )
                            {
                                Remark += "  <br />";
                            }
                            Remark += Remark2;
                        }
                        else
                        {
                            // If reading fails here, Remark stays null.
                            try
                            {
                                Remark = R[ "sOperationRemark2" ].ToString();
                                if ( Remark == null )
                                {
                                    Remark = "";
                                }
                            }
                            catch { }

                        }
                        int Nights = ToInt16( R[ "iNights" ] );
                        int Night = ToInt16( R[ "iNight" ] );

                        // A row with no room assigned takes the first regular room of its
                        // sub-item, in dictionary order, that has no Arrive, no Stay and no
                        // reservation line. Writing ReservationLineId claims that room, so a
                        // second unassigned row for the same sub-item gets the next free one: if
                        // rooms 101 and 102 are free in that order, the first row lands in 101 and
                        // the second in 102.
                        if ( RoomId == 0 )
                        {
                            List<Room> RRI = CR.Rooms.ListOfRooms.Values.Where( Rm => Rm.SubItemId == SubItemId && Rm.Type == eCleanRoomType_t.Reg && !Rm.Arrive.HasValue
                                && !Rm.Stay.HasValue && Rm.ReservationLineId == 0 ).ToList();

                            if ( RRI.Count > 0 )
                            {
                                RoomId = RRI[ 0 ].RoomId;
                                RRI[ 0 ].ReservationLineId = ReservationsLineId;
                            }
                        }

                        // If no free room was found, RoomId is still 0 here; every write below
                        // checks the looked-up room for null.
                        Room Room = CR.Rooms[ new RoomKey( SubItemId, RoomId ) ];

                        if ( Arrive )
                        {
                            if ( Room != null )
                                Room.Arrive = true;
                        }
                        else
                        {
                            if ( Room != null )
                                Room.Stay = true;
                        }

                        if ( Room != null )
                        {
                            Room.Adults = Adults;
                            Room.Children = Children;
                            Room.Infants = Infants;
                            Room.Remark = Remark;
                        }
                    }

                    // Checkouts dated the day before _Start only tie a reservation line to a room.
                    // This lets later cleaning rows that carry no room id find the room through
                    // ReservationLineId.
                    DataRowCollection RCkOut = _Datalink.dsCheckouts( _ItemId, _Start.AddDays( -1 ) ).Tables[ 0 ].Rows;

                    foreach ( DataRow R in RCkOut )
                    {
                        int RoomId = ToInt16( R[ "iRoomId" ] );
                        int ItemId = ToInt16( R[ "iItemId" ] );
                        int ReservationsLineId = ToInt32( R[ "iReservationsLineId" ] );
                        int SubItemId = ToInt32( R[ "iSubItemId" ] );

                        List<Room> R1 = null;

                        // Unassigned checkout rows take the first regular room of the sub-item
                        // that has no reservation line yet; assigned rows use the exact sub-item
                        // and room key.
                        if ( RoomId == 0 )
                        {
                            R1 = CR.Rooms.ListOfRooms.Values.Where( Rm => Rm.SubItemId == SubItemId && Rm.Type == eCleanRoomType_t.Reg && Rm.ReservationLineId == 0 ).ToList();
                        }
                        if ( RoomId > 0 )
                        {
                            R1 = new List<Room>();
                            Room X = CR.Rooms[ new RoomKey( SubItemId, RoomId ) ];
                            if ( X != null )
                            {
                                R1.Add( X );
                            }
                        }
                        // Only the first candidate gets the line. A row with no candidate changes
                        // nothing.
                        if ( R1.Count > 0 )
                            R1[ 0 ].ReservationLineId = ReservationsLineId;
                    }
                }

                // Day mode: every cleaning row writes into slot 0 of a room's Dates, which is the
                // entry for _Start.
                if ( _Period == ePeriod_t.Day )
                {
                    DataRowCollection RRoomsAutoCleanings = _Datalink.dsRoomsAutoCleanings( _ItemId, _Start, _End ).Tables[ 0 ].Rows;

                    foreach ( DataRow R in RRoomsAutoCleanings )
                    {
                        short ItemId = ToInt16( R[ "iItemId" ] );
                        short RoomId = ToInt16( R[ "iRoomId" ] );
                        short CleanId = ToInt16( R[ "iCleanId" ] );
                        int ReservationsLineId = ToInt32( R[ "iReservationsLineId" ] );
                        int CleaningLinesLineId = ToInt32( R[ "iCleaningsLines_LineId" ] );
                        int SubItemId = ToInt32( R[ "iSubItemId" ] );
                        short ServiceWorker = ToInt16( R[ "iServiceWorker" ] );
                        bool IsClean = ToBoolean( R[ "bIsClean" ] );
                        string Remark = R[ "sCleaningRemark" ].ToString();

                        List<Room> R1 = null;

                        // The room is found in up to three steps. A row without a room is matched
                        // by reservation line; a row with a room is matched by the sub-item and
                        // room key. If neither finds anything, the first regular room of the
                        // sub-item is used.
                        if ( RoomId == 0 )
                        {
                            R1 = CR.Rooms.ListOfRooms.Values.Where( Rm => Rm.ReservationLineId == ReservationsLineId && Rm.Type == eCleanRoomType_t.Reg ).ToList();
                        }
                        else
                        {
                            R1 = new List<Room>();
                            Room X = CR.Rooms[ new RoomKey( SubItemId, RoomId ) ];
                            if ( X != null )
                            {
                                R1.Add( X );
                            }
                        }
                        if ( R1 == null || R1.Count == 0 )
                        {
                            R1 = CR.Rooms.ListOfRooms.Values.Where( Rm => Rm.SubItemId == SubItemId && Rm.Type == eCleanRoomType_t.Reg ).ToList();
                        }

                        Room R2 = null;
                        if ( R1.Count > 0 )
                        {
                            R2 = R1[ 0 ];
                        }
                        if ( R2 != null )
                        {
                            // The slot may already hold a cleaning from an earlier row, and the
                            // one with the longer configured time is kept. For example, a held
                            // clean id with time 20 is replaced by a new one with 45 but kept
                            // against one with 10. An empty slot (id 0) always takes the new row.
                            short CleanDbId = R2.Dates[ 0 ].CleanId;
                            double CleanDbTime = 0;
                            double CleanTime = 0;
                            if ( CleanDbId > 0 )
                            {
                                CleanDbTime = GetCleanTime( 0, (short)R2.RoomId, CleanDbId );
                            }
                            // The ternary passes the numeric value of Reg or Actv as the ref type,
                            // matching the room's own type, so the time comes from the right set
                            // of clean times.
                            CleanTime = GetCleanTime( ( R2.Type == eCleanRoomType_t.Reg ? ToInt16( (int)eCleanRoomType_t.Reg ) : ToInt16( (int)eCleanRoomType_t.Actv ) ), (short)R2.RoomId, CleanId );

                            if ( CleanDbId == 0 || ( CleanDbId > 0 && CleanTime > CleanDbTime ) )
                            {
                                R2.Dates[ 0 ].CleanId = CleanId;
                                R2.Dates[ 0 ].CleaningsLinesLineId = CleaningLinesLineId;
                                // A zero time means no configured duration, so the slot keeps its
                                // existing CleanTime.
                                if ( CleanTime > 0 )
                                {
                                    R2.Dates[ 0 ].CleanTime = CleanTime;
                                }
                                R2.Cleaner = ServiceWorker;
                                // A slot that is already both clean and marked clean stays clean;
                                // otherwise the row's bIsClean decides.
                                R2.Dates[ 0 ].Clean = ( R2.Dates[ 0 ].Clean.HasValue && R2.Dates[ 0 ].Clean.Value && R2.Dates[ 0 ].IsMarkedClean.HasValue && R2.Dates[ 0 ].IsMarkedClean.Value ? true : IsClean );
                            }
                            // Empty cleaning remarks do not overwrite the remark set from
                            // occupancy rows.
                            if ( Remark.Length > 0 )
                            {
                                R2.Remark = Remark;
                            }
                        }
                    }

                    // Activity rows carry only an activity id and a clean id. The cleaner is reset
                    // to 0 and IsClean is false, so Clean stays true only where the slot was
                    // already clean and marked clean, which is how Activities creates activity
                    // slots.
                    DataRowCollection RActvAutoCleanings = _Datalink.dsActvAutoCleanings( _ItemId, _Start, _End ).Tables[ 0 ].Rows;

                    foreach ( DataRow R in RActvAutoCleanings )
                    {
                        short ItemId = ToInt16( R[ "iItemId" ] );
                        short RoomId = ToInt16( R[ "iActivityId" ] );
                        short CleanId = ToInt16( R[ "iCleanId" ] );
                        int CleaningLinesLineId = 0;
                        short ServiceWorker = 0;
                        bool IsClean = false;

                        List<Room> R1 = null;

                        if ( RoomId > 0 )
                        {
                            // Activities are matched by id and type only; rows without an activity
                            // id are skipped.
                            R1 = CR.Rooms.ListOfRooms.Values.Where( Rm => Rm.RoomId == RoomId && Rm.Type == eCleanRoomType_t.Actv ).ToList();
                        }

                        Room R2 = null;
                        if ( R1 != null && R1.Count > 0 )
                        {
                            R2 = R1[ 0 ];
                        }
                        if ( R2 != null )
                        {
                            R2.Dates[ 0 ].CleanId = CleanId;
                            R2.Dates[ 0 ].CleaningsLinesLineId = 0;
                            double CleanTime = GetCleanTime( ( R2.Type == eCleanRoomType_t.Reg ? ToInt16( (int)eCleanRoomType_t.Reg ) : ToInt16( (int)eCleanRoomType_t.Actv ) ), (short)R2.RoomId, CleanId );
                            if ( CleanTime > 0 )
                            {
                                R2.Dates[ 0 ].CleanTime = CleanTime;
                            }
                            R2.Cleaner = ServiceWorker;
                            R2.Dates[ 0 ].CleaningsLinesLineId = CleaningLinesLineId;
                            R2.Dates[ 0 ].Clean = ( R2.Dates[ 0 ].Clean.HasValue && R2.Dates[ 0 ].Clean.Value && R2.Dates[ 0 ].IsMarkedClean.HasValue && R2.Dates[ 0 ].IsMarkedClean.Value ? true : IsClean );
                        }
                    }

                    // Manual rows overwrite the slot without the time comparison used for
                    // automatic rows. Because they run last, they replace whatever the automatic
                    // pass chose.
                    DataRowCollection RRoomsManualCleanings = _Datalink.dsRoomsManualCleanings( _ItemId, _Start, _End ).Tables[ 0 ].Rows;

                    foreach ( DataRow R in RRoomsManualCleanings )
                    {
                        // Any iRefType other than the Reg value is treated as an activity.
                        eCleanRoomType_t Type = ToInt16( R[ "iRefType" ] ) == (int)eCleanRoomType_t.Reg ? eCleanRoomType_t.Reg : eCleanRoomType_t.Actv;
                        short ItemId = ToInt16( R[ "iItemId" ] );
                        short RoomId = ToInt16( R[ "iRoomId" ] );
                        short CleanId = ToInt16( R[ "iCleanId" ] );
                        int CleaningLinesLineId = ToInt32( R[ "iCleaningsLines_LineId" ] );
                        short ServiceWorker = ToInt16( R[ "iServiceWorker" ] );
                        bool IsClean = ToBoolean( R[ "bIsClean" ] );
                        string Remark = R[ "sCleaningRemark" ].ToString();

                        List<Room> R1 = null;

                        // Rows without a room id are skipped. Matching is by RoomId and type only,
                        // so if the same RoomId exists in several sub-items, the first in
                        // dictionary order is taken.
                        if ( RoomId > 0 )
                        {
                            R1 = CR.Rooms.ListOfRooms.Values.Where( Rm => Rm.RoomId == RoomId && Rm.Type == Type ).ToList();
                        }

                        Room R2 = null;
                        if ( R1 != null && R1.Count > 0 )
                        {
                            R2 = R1[ 0 ];
                        }
                        if ( R2 != null )
                        {
                            R2.Dates[ 0 ].CleanId = CleanId;
                            R2.Dates[ 0 ].CleaningsLinesLineId = CleaningLinesLineId;
                            double CleanTime = GetCleanTime( ( Type == eCleanRoomType_t.Reg ? ToInt16( (int)eCleanRoomType_t.Reg ) : ToInt16( (int)eCleanRoomType_t.Actv ) ), (short)R2.RoomId, CleanId );
                            if ( CleanTime > 0 )
                            {
                                R2.Dates[ 0 ].CleanTime = CleanTime;
                            }
                            R2.Cleaner = ServiceWorker;
                            R2.Dates[ 0 ].Clean = ( R2.Dates[ 0 ].Clean.HasValue && R2.Dates[ 0 ].Clean.Value && R2.Dates[ 0 ].IsMarkedClean.HasValue && R2.Dates[ 0 ].IsMarkedClean.Value ? true : IsClean );
                            if ( Remark.Length > 0 )
                            {
                                R2.Remark = Remark;
                            }
                        }
                    }
                }
                else
                {
                    // Multi-day mode: each row carries its own date, which picks the date slot.
                    // Cleaner and remark are not set in this mode.
                    DataRowCollection RRoomsAutoCleanings = _Datalink.dsRoomsAutoCleanings( _ItemId, _Start, _End ).Tables[ 0 ].Rows;

                    foreach ( DataRow R in RRoomsAutoCleanings )
                    {
                        short RoomId = ToInt16( R[ "iRoomId" ] );
                        short ItemId = ToInt16( R[ "iItemId" ] );
                        short CleanId = ToInt16( R[ "iCleanId" ] );
                        int ReservationsLineId = ToInt32( R[ "iReservationsLineId" ] );
                        int CleaningLinesLineId = ToInt32( R[ "iCleaningsLines_LineId" ] );
                        int SubItemId = ToInt32( R[ "iSubItemId" ] );
                        short ServiceWorker = ToInt16( R[ "iServiceWorker" ] );
                        bool IsClean = ToBoolean( R[ "bIsClean" ] );
                        DateTime Date = ToDateTime( R[ "dtDate" ] );

                        Room R1 = null;

                        // Unassigned rows are matched through the reservation line only, with no
                        // sub-item fallback as in day mode.
                        if ( RoomId == 0 )
                        {
                            var RRI = CR.Rooms.ListOfRooms.Values.Where( Rm => Rm.ReservationLineId == ReservationsLineId && Rm.Type == eCleanRoomType_t.Reg ).ToList();
                            if ( RRI.Count > 0 )
                            {
                                R1 = RRI[ 0 ];
                            }
                        }
                        else
                        {
                            R1 = CR.Rooms[ new RoomKey( SubItemId, RoomId ) ];
                        }
                        if ( R1 != null )
                        {
                            // The slot index is the number of whole days from _Start, so a row
                            // dated two days after _Start goes to Dates[2]. Row dates must lie
                            // within _Start.._End, because Dates holds one slot per day of that
                            // range.
                            int DateIndex = (int)( Date - _Start ).Days;
                            short CleanDbId = R1.Dates[ DateIndex ].CleanId;
                            double CleanDbTime = 0;
                            double CleanTime = 0;
                            if ( CleanDbId > 0 )
                            {
                                // Same keep-the-longer rule as in day mode, with the ref type
                                // fixed to Reg.
                                CleanDbTime = GetCleanTime( (short)eCleanRoomType_t.Reg, (short)R1.RoomId, CleanDbId );
                            }
                            CleanTime = GetCleanTime( (short)eCleanRoomType_t.Reg, (short)R1.RoomId, CleanId );

                            if ( CleanDbId == 0 || ( CleanDbId > 0 && CleanTime > CleanDbTime ) )
                            {
                                R1.Dates[ DateIndex ].CleanId = CleanId;
                                R1.Dates[ DateIndex ].CleaningsLinesLineId = CleaningLinesLineId;
                                R1.Dates[ DateIndex ].Clean = ( R1.Dates[ DateIndex ].Clean.HasValue && R1.Dates[ DateIndex ].Clean.Value && R1.Dates[ DateIndex ].IsMarkedClean.HasValue && R1.Dates[ DateIndex ].IsMarkedClean.Value ? true : IsClean );
                                if ( CleanTime > 0 )
                                {
                                    R1.Dates[ DateIndex ].CleanTime = CleanTime;
                                }
                            }
                        }
                    }

                    // Each pass of the day loop writes every activity row's clean id into that
                    // day's slot, so an activity gets the same clean id on each day of the range.
                    // If several rows name the same activity, the last one wins.
                    for ( DateTime D = _Start; D <= _End; D = D.AddDays( 1 ) )
                    {
                        DataRowCollection RActvAutoCleanings = _Datalink.dsActvAutoCleanings( _ItemId, _Start, _End ).Tables[ 0 ].Rows;

                        foreach ( DataRow R in RActvAutoCleanings )
                        {
                            short ItemId = ToInt16( R[ "iItemId" ] );
                            short RoomId = ToInt16( R[ "iActivityId" ] );
                            short CleanId = ToInt16( R[ "iCleanId" ] );
                            int CleaningLinesLineId = 0;
                            short ServiceWorker = 0;
                            bool IsClean = false;

                            if ( RoomId > 0 )
                            {
                                List<Room> R1 = CR.Rooms.ListOfRooms.Values.Where( Rm => Rm.RoomId == RoomId && Rm.Type == eCleanRoomType_t.Actv ).ToList();
                                if ( R1.Count > 0 )
                                {
                                    int DateIndex = (int)( D - _Start ).Days;
                                    R1[ 0 ].Dates[ DateIndex ].CleanId = CleanId;
                                    R1[ 0 ].Dates[ DateIndex ].CleaningsLinesLineId = 0;
                                    // Only the clean id and time are written here; Clean and the
                                    // cleaner are left as they were.
                                    double CleanTime = GetCleanTime( (short)eCleanRoomType_t.Actv, (short)R1[ 0 ].RoomId, CleanId );
                                    if ( CleanTime > 0 )
                                    {
                                        R1[ 0 ].Dates[ DateIndex ].CleanTime = CleanTime;
                                    }
                                }
                            }
                        }
                    }

                    // Manual rows run last and overwrite the dated slot unconditionally, for rooms
                    // and activities alike.
                    DataRowCollection RRoomsManualCleanings = _Datalink.dsRoomsManualCleanings( _ItemId, _Start, _End ).Tables[ 0 ].Rows;

                    foreach ( DataRow R in RRoomsManualCleanings )
                    {
                        eCleanRoomType_t Type = ToInt16( R[ "iRefType" ] ) == (int)eCleanRoomType_t.Reg ? eCleanRoomType_t.Reg : eCleanRoomType_t.Actv;
                        short RoomId = ToInt16( R[ "iRoomId" ] );
                        short ItemId = ToInt16( R[ "iItemId" ] );
                        short CleanId = ToInt16( R[ "iCleanId" ] );
                        int CleaningLinesLineId = ToInt32( R[ "iCleaningsLines_LineId" ] );
                        short ServiceWorker = ToInt16( R[ "iServiceWorker" ] );
                        bool IsClean = ToBoolean( R[ "bIsClean" ] );
                        DateTime Date = ToDateTime( R[ "dtDate" ] );

                        if ( RoomId > 0 )
                        {
                            List<Room> R1 = CR.Rooms.ListOfRooms.Values.Where( Rm => Rm.RoomId == RoomId && Rm.Type == Type ).ToList();
                            if ( R1.Count > 0 )
                            {
                                int DateIndex = (int)( Date - _Start ).Days;
                                R1[ 0 ].Dates[ DateIndex ].CleanId = CleanId;
                                R1[ 0 ].Dates[ DateIndex ].CleaningsLinesLineId = CleaningLinesLineId;
                                R1[ 0 ].Dates[ DateIndex ].Clean = ( R1[ 0 ].Dates[ DateIndex ].Clean.HasValue && R1[ 0 ].Dates[ DateIndex ].Clean.Value && R1[ 0 ].Dates[ DateIndex ].IsMarkedClean.HasValue && R1[ 0 ].Dates[ DateIndex ].IsMarkedClean.Value ? true : IsClean );
                                double CleanTime = GetCleanTime( ( Type == eCleanRoomType_t.Reg ? ToInt16( (int)eCleanRoomType_t.Reg ) : ToInt16( (int)eCleanRoomType_t.Actv ) ), RoomId, CleanId );
                                if ( CleanTime > 0 )
                                {
                                    R1[ 0 ].Dates[ DateIndex ].CleanTime = CleanTime;
                                }
                            }
                        }
                    }
                }
                return CR;
            }
        }

        /// <summary>
        /// Returns the configured duration for the first entry in the cached CleanTimes list that
        /// matches ref type, room and clean id. It returns 0 when none is configured, and callers
        /// then leave the slot's time unchanged.
        /// </summary>
        private double GetCleanTime( short RefType, short RoomId, short CleanId )
        {
            List<CleanTime> T = CleanTimes.Where( CT => CT.RefType == RefType && CT.RoomId == RoomId && CT.CleanId == CleanId ).ToList();
            if ( T.Count == 0 )
            {
                return 0;
            }
            return T[ 0 ].Time;
        }

        /// <summary>
        /// Loaded once from dsRoomsCleanTime. The Field&lt;T&gt; casts need iRefType to be a byte
        /// column and dTime a double; a type mismatch or a null value throws.
        /// </summary>
        private List<CleanTime> CleanTimes
        {
            get
            {
                if ( _CleanTimes == null )
                {
                    DataSet dToursHashTags = _Datalink.dsRoomsCleanTime( _ItemId );
                    _CleanTimes = dToursHashTags.Tables[ 0 ].AsEnumerable().Select( CT =>
                    new CleanTime()
                    {
                        CleanId = CT.Field<short>( "iCleanId" ),
                        RefType = CT.Field<byte>( "iRefType" ),
                        RoomId = CT.Field<short>( "iRoomId" ),
                        Time = CT.Field<double>( "dTime" )
                    } ).ToList();
                }
                return _CleanTimes;
            }
        }

        /// <summary>
        /// Cached flag that is true only when the parameter text equals true.ToString(), which is
        /// "True". Since the comparison is exact, any other spelling counts as off.
        /// </summary>
        private bool MarkCleanRooms
        {
            get
            {
                if ( !_MarkCleanRooms.HasValue )
                {
                    _MarkCleanRooms = _Datalink.GetParam( _ItemId, "bMarkCleanRooms" ) == true.ToString();
                }
                return _MarkCleanRooms.Value;
            }
        }

        /// <summary>
        /// Cached clean type ids and descriptions; also used by ToCleanDesc.
        /// </summary>
        private List<Tuple<short, string>> TypesOfCleanings
        {
            get
            {
                if ( _TypesOfCleanings == null )
                {
                    DataSet dToursHashTags = _Datalink.dsCleanTypes( _ItemId );
                    _TypesOfCleanings = dToursHashTags.Tables[ 0 ].AsEnumerable().Select( CT =>
                        new Tuple<short, string>( CT.Field<short>( "iCleanId" ), CT.Field<string>( "sDesc" ) ) ).ToList();
                }
                return _TypesOfCleanings;
            }
        }

        /// <summary>
        /// Cached worker ids and names; also used by ToCleaner.
        /// </summary>
        private List<Tuple<short, string>> ListOfCleaners
        {
            get
            {
                if ( _ListOfCleaners == null )
                {
                    DataSet dCleaners = _Datalink.dsServiceWorkers( _ItemId );
                    _ListOfCleaners = dCleaners.Tables[ 0 ].AsEnumerable().Select( C =>
                        new Tuple<short, string>( C.Field<short>( "iWorkerId" ), C.Field<string>( "sName" ) ) ).ToList();
                }
                return _ListOfCleaners;
            }
        }

        /// <summary>
        /// Builds one entry per calendar day from _Start to _End inclusive, and rebuilds it on
        /// every access. A start and end two days apart give three entries; an end before the start
        /// gives none.
        /// </summary>
        private List<CleningDay> ListOfDays
        {
            get
            {
                var DL = new List<CleningDay>();
                for ( DateTime d = _Start; d <= _End; d = d.AddDays( 1 ) )
                {
                    DL.Add( new CleningDay()
                    {
                        Date = d.Date
                    } );
                }
                return DL;
            }
        }

        /// <summary>
        /// Builds the room dictionary in stages: join, day-mode filtering, clean-state calculation,
        /// mapping to Room, then merging with the activities.
        /// </summary>
        private Rooms ListOfRooms
        {
            get
            {
                // The inner join keeps only room names whose sub-item is in SubItems. The group
                // join with DefaultIfEmpty is a left join to reception info, so rooms without it
                // get fixed early default dates and LastAction 0. Reception info matches on RoomId
                // alone, so a room with several reception rows yields several rows here.
                var CRooms = SubItems.Join( CleanedRooms, SI => SI.SubItemId, CR => CR.SubItemId, ( SI, CR ) => new { SI, CR } ).GroupJoin( RoomsReceptionInfo,
                   a => a.CR.RoomId, RI => RI.RoomId, ( a, GJ ) => new
                   {
                       a,
                       GJ
                   } ).SelectMany( a => a.GJ.DefaultIfEmpty(), ( a, b ) =>
                       new CleaningRoom()
                       {
                           SubItemId = a.a.SI.SubItemId,
                           RoomId = a.a.CR.RoomId,
                           SubItemName = a.a.SI.SubItemName,
                           Dorm = a.a.SI.Dorm,
                           RoomName = a.a.CR.Name,
                           Sort = a.a.CR.Sort,
                           CleanDate = a.a.CR.CleanDate,
                           MarkClean = ( b == null ? new DateTime( 2001, 1, 1 ) : b.MarkClean ),
                           CheckIn = ( b == null ? new DateTime( 2001, 1, 1 ) : b.CheckIn ),
                           CheckOut = ( b == null ? new DateTime( 2001, 1, 1 ) : b.CheckOut ),
                           Clean = a.a.CR.Clean,
                           LastAction = ( b == null ? (byte)0 : b.LastAction )
                       } ).ToList();

                // Day mode drops rooms that have a reservation today with Status 1, LineStatus 1
                // and a negative order id. The group join finds such reservations, and the Where
                // keeps only rooms with none.
                if ( _Period == ePeriod_t.Day )
                {
                    // The two key selectors must build anonymous types with the same property
                    // names, types and order for the keys to compare equal. That is why the
                    // reservation side casts to int and the room side casts to byte.
                    CRooms = CRooms.GroupJoin( TodayReservations, Room => new
                    {
                        SubItemId = Room.SubItemId,
                        RoomId = Room.RoomId,
                        Status = (byte)1,
                        LineStatus = (byte)1,
                        InformativeOrder = true
                    }, R => new
                    {
                        SubItemId = (int)R.SubItemId,
                        RoomId = (int)R.RoomId,
                        Status = R.Status,
                        LineStatus = R.LineStatus,
                        InformativeOrder = ( R.OrderId < 0 )
                    }, ( Room, GJR ) => new
                    {
                        Room,
                        GJR
                    } ).SelectMany( a => a.GJR.DefaultIfEmpty(), ( a, LJR ) => new
                    {
                        a,
                        LJR
                    } ).Where( a => a.LJR == null ).Select( a => a.a.Room ).ToList();

                    // Grouping on every field collapses identical rows, such as those the left
                    // join produced from repeated reception info.
                    CRooms = CRooms.GroupBy( R => new
                    {
                        SubItemId = R.SubItemId,
                        RoomId = R.RoomId,
                        SubItemName = R.SubItemName,
                        Dorm = R.Dorm,
                        RoomName = R.RoomName,
                        Sort = R.Sort,
                        CleanDate = R.CleanDate,
                        MarkClean = R.MarkClean,
                        CheckIn = R.CheckIn,
                        CheckOut = R.CheckOut,
                        Clean = R.Clean,
                        LastAction = R.LastAction
                    } ).Select( G => new CleaningRoom()
                    {
                        SubItemId = G.Key.SubItemId,
                        RoomId = G.Key.RoomId,
                        SubItemName = G.Key.SubItemName,
                        Dorm = G.Key.Dorm,
                        RoomName = G.Key.RoomName,
                        Sort = G.Key.Sort,
                        CleanDate = G.Key.CleanDate,
                        MarkClean = G.Key.MarkClean,
                        CheckIn = G.Key.CheckIn,
                        CheckOut = G.Key.CheckOut,
                        Clean = G.Key.Clean,
                        LastAction = G.Key.LastAction
                    } ).ToList();
                }

                // Dorm rooms are never clean; other rooms go through IsClean. MarkedClean is
                // worked out separately and later copied into every date slot.
                CRooms = CRooms.Select( R => new CleaningRoom
                {
                    SubItemId = R.SubItemId,
                    RoomId = R.RoomId,
                    RoomName = R.RoomName,
                    Dorm = R.Dorm,
                    SubItemName = R.SubItemName,
                    Sort = R.Sort,
                    Clean = !R.Dorm && IsClean( R.LastAction, R.MarkClean, R.CleanDate, R.CheckIn, R.CheckOut, R.Clean, String.Format( "{0}-{1}", R.SubItemName, R.RoomName ) ),
                    MarkedClean = MarkedClean( R.MarkClean, R.CheckIn, R.CheckOut ),
                    ReservationLineId = 0,
                    Arrive = false,
                    Stay = false,
                    Depart = false,
                    Night = 0,
                    OfNights = 0,
                    Adults = 0,
                    Children = 0,
                    Infants = 0,
                    CleanId = 0
                } ).ToList();

                // Every regular room starts with one date slot per day, holding its computed clean
                // and marked-clean state and no cleaning assigned.
                List<Room> ListOfRooms = CRooms.Select( R => new Room
                {
                    RoomId = R.RoomId,
                    RoomName = R.RoomName,
                    SubItemName = R.SubItemName,
                    Type = eCleanRoomType_t.Reg,
                    Dates = ListOfRoomDays( R.Clean, 0, R.MarkedClean ),
                    SubItemId = R.SubItemId,
                    ReservationLineId = 0,
                    Adults = 0,
                    Children = 0,
                    Infants = 0,
                    Cleaner = 0,
                    Sort = R.Sort
                } ).ToList();

                // Activities are merged in, and the result is ordered by Sort and keyed by
                // sub-item and room id. ToDictionary throws on a duplicate key.
                Rooms r = new Rooms
                {
                    ListOfRooms = ListOfRooms.Select( R => R ).Union( Activities.Select( A => A ) ).ToList().OrderBy( R => R.Sort ).ToDictionary( R => new RoomKey( R.SubItemId, R.RoomId ) )
                };

                return r;
            }
        }

        /// <summary>
        /// Creates one RoomDate per day of ListOfDays, each with the same Clean and IsMarkedClean
        /// values and no cleaning id or time. The date is stored as a short date string.
        /// </summary>
        private List<RoomDate> ListOfRoomDays( bool? Clean, double CleanTime, bool? IsMarkedClean )
        {
            var RoomDdl = new List<RoomDate>();
            foreach ( CleningDay d in ListOfDays )
            {
                RoomDdl.Add( new RoomDate()
                {
                    Date = d.Date.ToShortDateString(),
                    Clean = Clean,
                    CleanId = 0,
                    CleaningsLinesLineId = 0,
                    CleanTime = 0,
                    IsMarkedClean = IsMarkedClean
                } );
            }
            return RoomDdl;
        }

        /// <summary>
        /// Decides a room's clean state from its last reception action and its timestamps; the
        /// rules are checked in order and the first one that applies wins.
        /// </summary>
        private bool IsClean( byte LastAction, DateTime MarkClean, DateTime CleanDate, DateTime CheckIn, DateTime CheckOut, bool? Clean, String Debug )
        {
            // A mark-clean action counts only if it is later than the clean date, the check-in and
            // the check-out.
            if ( LastAction == (byte)e104_DoneByAction.MarkedClean && MarkClean > CleanDate && MarkClean > CheckIn && MarkClean > CheckOut )
            {
                return true; // Was a mark clean action
            }
            if ( Clean == null )
            {
                return false; // New line
            }
            if ( LastAction == (byte)e104_DoneByAction.RoomClosed && CheckOut > CleanDate )
            {
                return false; // Check out on dirty
            }

            if ( LastAction == (byte)e104_DoneByAction.RoomMarkedDirty && MarkClean > CleanDate )
            {
                return false; // Marked Dirty after clean update
            }
            // When no rule applies, the stored value stands. For example, with Clean true, a
            // check-out before the clean date and a last action that is not mark-clean, the result
            // is true.
            return (bool)Clean;
        }

        /// <summary>
        /// True only when the mark-clean time is strictly later than both check-in and check-out. A
        /// room with no reception info has all three at the same default and so is not marked
        /// clean.
        /// </summary>
        private bool MarkedClean( DateTime MarkClean, DateTime CheckIn, DateTime CheckOut )
        {
            if ( MarkClean > CheckIn && MarkClean > CheckOut )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// When the mark-clean parameter is on, every cleaning line is checked against every room
        /// name, and the line's state is copied onto names with the same RoomId; the sub-item is
        /// not compared. The CleanDate &lt;= Date check makes the latest-dated line win whatever
        /// order the lines arrive in, and among lines with equal dates the last in list order wins.
        /// Clean becomes true only for a closed line status.
        /// </summary>
        private List<RoomName> CleanedRooms
        {
            get
            {
                // Names are edited in the cached list, so each access reapplies the lines on top
                // of earlier results.
                if ( MarkCleanRooms )
                {
                    List<CleanLine> CL = CleanLines;

                    foreach ( CleanLine C in CL )
                    {
                        foreach ( RoomName RN in RoomNames )
                        {
                            if ( RN.RoomId == C.RoomId && RN.CleanDate <= C.Date )
                            {
                                RN.Clean = C.LineStatus == (byte)eLineStatus_t.Closed;
                                RN.CleanDate = C.Date;
                                RN.CleanId = ToInt16( C.CleanId );
                            }
                        }
                    }
                }

                return RoomNames;
            }
        }

        /// <summary>
        /// Loaded once. CleanDate starts at a fixed early default, which CleanedRooms compares
        /// against line dates.
        /// </summary>
        private List<RoomName> RoomNames
        {
            get
            {
                if ( _RoomNames == null )
                {
                    DataSet dRoomNames = _Datalink.dsRoomNames( _ItemId, _ItemBranchId );
                    _RoomNames = dRoomNames.Tables[ 0 ].AsEnumerable().Select( RN =>
                        new RoomName()
                        {
                            SubItemId = RN.Field<int>( "iSubItemId" ),
                            RoomId = RN.Field<short>( "iRoomId" ),
                            Clean = RN.Field<bool>( "bClean" ),
                            Name = RN.Field<string>( "sRoomName" ),
                            Sort = RN.Field<Byte>( "iSort" ),
                            CleanDate = new DateTime( 2001, 1, 1 )
                        } ).ToList();
                }
                return _RoomNames;
            }
        }

        /// <summary>
        /// Not cached: each access queries dsCleaningsLines again.
        /// </summary>
        private List<CleanLine> CleanLines
        {
            get
            {
                DataSet dCleanLines = _Datalink.dsCleaningsLines( _ItemId );

                return dCleanLines.Tables[ 0 ].AsEnumerable().Select( CL =>
                    new CleanLine()
                    {
                        RoomId = CL.Field<short>( "iRoomId" ),
                        CleanId = CL.Field<short>( "iCleanId" ),
                        LineStatus = CL.Field<byte>( "iLineStatus" ),
                        Date = CL.Field<DateTime>( "dtDate" )
                    } ).ToList();
            }
        }

        /// <summary>
        /// Sub-items of the item and branch, queried again on each access.
        /// </summary>
        private List<SubItem> SubItems
        {
            get
            {
                DataSet dSubItems = _Datalink.dsCleaningRooms( _ItemId, _ItemBranchId );

                return dSubItems.Tables[ 0 ].AsEnumerable().Select( CR =>
                    new SubItem()
                    {
                        SubItemId = CR.Field<int>( "iSubItemId" ),
                        SubItemName = CR.Field<string>( "sSubItemName" ),
                        Dorm = CR.Field<bool>( "bDorm" )
                    } ).ToList();
            }
        }

        /// <summary>
        /// Reception timestamps and last action per room, queried again on each access; they feed
        /// the left join in ListOfRooms.
        /// </summary>
        private List<RoomReceptionInfo> RoomsReceptionInfo
        {
            get
            {
                DataSet dRoomsReceptionInfo = _Datalink.dsRoomReceptionInfo( _ItemId );

                return dRoomsReceptionInfo.Tables[ 0 ].AsEnumerable().Select( RRI =>
                    new RoomReceptionInfo()
                    {
                        CheckIn = RRI.Field<DateTime>( "dtCheckIn" ),
                        CheckOut = RRI.Field<DateTime>( "dtCheckOut" ),
                        LastAction = RRI.Field<byte>( "iLastAction" ),
                        MarkClean = RRI.Field<DateTime>( "dtMarkClean" ),
                        RoomId = RRI.Field<short>( "iRoomId" )
                    } ).ToList();
            }
        }

        /// <summary>
        /// Only day mode queries the reservations for _Start; other periods get an empty list, so
        /// the filter in ListOfRooms removes nothing.
        /// </summary>
        private List<Reservation> TodayReservations
        {
            get
            {
                if ( _Period == ePeriod_t.Day )
                {
                    DataSet dReservations = _Datalink.dsReservationsToday( _ItemId, _Start );

                    return dReservations.Tables[ 0 ].AsEnumerable().Select( R =>
                        new Reservation()
                        {
                            ItemId = R.Field<short>( "iItemId" ),
                            LineStatus = R.Field<byte>( "iLineStatus" ),
                            OrderId = R.Field<int>( "iOrderId" ),
                            RoomId = R.Field<short>( "iRoomId" ),
                            Status = R.Field<byte>( "iStatus" ),
                            SubItemId = R.Field<short>( "iSubItemId" )
                        } ).ToList();
                }
                return new List<Reservation>();
            }
        }

        /// <summary>
        /// Activities become cached Room entries of type Actv whose slots start clean and marked
        /// clean. SubItemName holds the activity description.
        /// </summary>
        private List<Room> Activities
        {
            get
            {
                if ( _Activities == null )
                {
                    DataSet dReservations = _Datalink.dsActivities( _ItemId );

                    _Activities = dReservations.Tables[ 0 ].AsEnumerable().Select( A =>
                        new Room()
                        {
                            Type = eCleanRoomType_t.Actv,
                            RoomId = A.Field<int>( "iActivityId" ),
                            SubItemName = A.Field<string>( "sDesc" ),
                            Dates = ListOfRoomDays( true, 0, true )
                        } ).ToList();
                }
                return _Activities;
            }
        }

        /// <summary>
        /// Returns the description of the first clean type with this id, or null when none matches.
        /// </summary>
        public String ToCleanDesc( short Id )
        {
            List<Tuple<short, string>> TC = TypesOfCleanings.Where( T => T.Item1 == Id ).ToList();
            if ( TC == null || TC.Count == 0 )
            {
                return null;
            }
            return TC[ 0 ].Item2;
        }

        /// <summary>
        /// Returns the name of the first worker with this id, or null when none matches.
        /// </summary>
        public String ToCleaner( short Id )
        {
            List<Tuple<short, string>> TC = ListOfCleaners.Where( C => C.Item1 == Id ).ToList();
            if ( TC == null || TC.Count == 0 )
            {
                return null;
            }
            return TC[ 0 ].Item2;
        }
    }
}
