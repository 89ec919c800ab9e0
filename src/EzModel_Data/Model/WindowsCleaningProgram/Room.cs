/*
 * Room describes one row of the cleaning report: its type, names, reservation details, guests,
 * remark, assigned cleaner and sort position. Its Dates list holds a RoomDate per day, giving the
 * clean id, cleaning line id, clean flag, time and mark-clean flag.
 */
using System;
using System.Collections.Generic;

namespace GalvaRix
{
    public class Room
    {
        public eCleanRoomType_t Type { get; set; }

        public int RoomId { get; set; }

        public string SubItemName { get; set; }

        public string RoomName { get; set; }

        public List<RoomDate> Dates { get; set; }

        public int SubItemId { get; set; }

        public bool? Arrive { get; set; }

        public bool? Stay { get; set; }

        public int ReservationLineId { get; set; }

        public Int16 Adults { get; set; }

        public Int16 Children { get; set; }

        public Int16 Infants { get; set; }

        public string Remark { get; set; }

        public Int16 Cleaner { get; set; }

		public Int16 Sort { get; set; }
    }

    /// <summary>
    /// Date is kept as a string here, unlike the DateTime dates in the other cleaning models.
    /// </summary>
    public class RoomDate
    {
        public string Date { get; set; }

        public Int16 CleanId { get; set; }

        public int CleaningsLinesLineId { get; set; }

        public bool? Clean { get; set; }

        public double CleanTime { get; set; }

        public bool? IsMarkedClean { get; set; }
    }
}
