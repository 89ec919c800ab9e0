/*
 * Writes and lookups for booked activities: saving a line, setting its room status, plus capacity,
 * worker-treatment, worker-overlap and worker-schedule queries. Overlap tests use dtStart <=
 * moment < dtEnd, so a booking that ends exactly at the checked moment does not count.
 */
using System;
using System.Data;

namespace EZCommon
{
    public partial class BCDBInterface
    {
        /// <summary>
        /// Upserts one row keyed by item, adds line and index. An index of -1 first deletes every
        /// row of that adds line whose index is not 0, then writes the row at index 0 through
        /// GREATEST(-1, 0). Any other index deletes nothing and inserts or updates that exact
        /// index. The delete never touches index 0, so it cannot clash with the insert in the same
        /// statement.
        /// </summary>
        public int InsUpdActivity(short iItemId, int iAddsLineId, short iIndex, short iActivityItemId, short iActivityId,
            DateTime dtStart, DateTime dtEnd, short iQty, int iTreatId, short iWorkerId, string sRemark, string sGuestName)
        {
            return iExecute(@"WITH ""Replaced"" AS (
                    DELETE FROM ""tblActivities""
                    WHERE @iIndex = -1 AND ""iItemId"" = @iItemId AND ""iAddsLineId"" = @iAddsLineId AND ""iIndex"" <> 0)
                INSERT INTO ""tblActivities"" (""iItemId"", ""iAddsLineId"", ""iIndex"", ""iActivityItemId"", ""iActivityId"",
                    ""dtStart"", ""dtEnd"", ""iQty"", ""iTreatId"", ""iWorkerId"", ""sRemark"", ""sGuestName"")
                VALUES (@iItemId, @iAddsLineId, GREATEST(@iIndex, 0), @iActivityItemId, @iActivityId,
                    @dtStart, @dtEnd, @iQty, @iTreatId, @iWorkerId, @sRemark, @sGuestName)
                ON CONFLICT (""iItemId"", ""iAddsLineId"", ""iIndex"") DO UPDATE SET
                    ""iActivityItemId"" = EXCLUDED.""iActivityItemId"", ""iActivityId"" = EXCLUDED.""iActivityId"",
                    ""dtStart"" = EXCLUDED.""dtStart"", ""dtEnd"" = EXCLUDED.""dtEnd"", ""iQty"" = EXCLUDED.""iQty"",
                    ""iTreatId"" = EXCLUDED.""iTreatId"", ""iWorkerId"" = EXCLUDED.""iWorkerId"",
                    ""sRemark"" = EXCLUDED.""sRemark"", ""sGuestName"" = EXCLUDED.""sGuestName""",
                "@iItemId", iItemId, "@iAddsLineId", iAddsLineId, "@iIndex", iIndex, "@iActivityItemId", iActivityItemId,
                "@iActivityId", iActivityId, "@dtStart", dtStart, "@dtEnd", dtEnd, "@iQty", iQty, "@iTreatId", iTreatId,
                "@iWorkerId", iWorkerId, "@sRemark", sRemark, "@sGuestName", sGuestName);
        }

        /// <summary>
        /// True when at least one row matched the item, adds line and index.
        /// </summary>
        public bool UpdActivity_RoomStatus(short iItemId, int iAddsLineId, short iIndex, short iRoomStatus)
        {
            return iExecute(@"UPDATE ""tblActivities"" SET ""iRoomStatus"" = @iRoomStatus
                WHERE ""iItemId"" = @iItemId AND ""iAddsLineId"" = @iAddsLineId AND ""iIndex"" = @iIndex",
                "@iItemId", iItemId, "@iAddsLineId", iAddsLineId, "@iIndex", iIndex, "@iRoomStatus", iRoomStatus) > 0;
        }

        /// <summary>
        /// Capacity of the activity type; returns 0 when no type row exists.
        /// </summary>
        public int iActvQty(short iActivityItemId, short iActivityId)
        {
            object oQty = oScalar(@"SELECT ""iQty"" FROM ""tblActivitiesTypes""
                WHERE ""iItemId"" = @iActivityItemId AND ""iActivityId"" = @iActivityId",
                "@iActivityItemId", iActivityItemId, "@iActivityId", iActivityId);
            return oQty == null ? 0 : Convert.ToInt32(oQty);
        }

        /// <summary>
        /// Sums the quantities already booked on this activity at dtDate across all items. It
        /// leaves out this item's rows for iAddsLineId and iIgnore_AddsLineId, and COALESCE returns
        /// 0 when nothing matches. Example: bookings of 2 and 3 covering 10:00 give 5.
        /// </summary>
        public int iActvVacancyCheck(short iItemId, short iActivityItemId, short iActivityId, int iAddsLineId, int iIgnore_AddsLineId, DateTime dtDate)
        {
            return Convert.ToInt32(oScalar(@"SELECT COALESCE(SUM(""iQty""), 0) FROM ""tblActivities""
                WHERE ""iActivityItemId"" = @iActivityItemId AND ""iActivityId"" = @iActivityId
                  AND ""dtStart"" <= @dtDate AND ""dtEnd"" > @dtDate
                  AND NOT (""iItemId"" = @iItemId AND ""iAddsLineId"" IN (@iAddsLineId, @iIgnore_AddsLineId))",
                "@iItemId", iItemId, "@iActivityItemId", iActivityItemId, "@iActivityId", iActivityId,
                "@iAddsLineId", iAddsLineId, "@iIgnore_AddsLineId", iIgnore_AddsLineId, "@dtDate", dtDate));
        }

        /// <summary>
        /// Counts links between the worker and the treatment; 0 means the worker has no link to
        /// that treatment.
        /// </summary>
        public int iServiceWorkersCount_ByTreat(short iActivityItemId, short iWorkerId, int iTreatId)
        {
            return Convert.ToInt32(oScalar(@"SELECT COUNT(*) FROM ""tblServiceWorkers"" W
                JOIN ""tblServiceWorkersTreats"" T ON T.""iItemId"" = W.""iItemId"" AND T.""iWorkerId"" = W.""iWorkerId""
                WHERE W.""iItemId"" = @iActivityItemId AND W.""iWorkerId"" = @iWorkerId AND T.""iTreatId"" = @iTreatId",
                "@iActivityItemId", iActivityItemId, "@iWorkerId", iWorkerId, "@iTreatId", iTreatId));
        }

        /// <summary>
        /// The worker's bookings covering dtDate. The row at this adds line and index is excluded,
        /// as is every row of iIgnore_AddsLineId. An empty table means no other booking of this
        /// worker covers that moment.
        /// </summary>
        public DataSet dsActivityTiming_WorkerVacancy(short iActivityItemId, int iAddsLineId, int iIgnore_AddsLineId, short iIndex, short iWorkerId, DateTime dtDate)
        {
            return dsFill(@"SELECT * FROM ""tblActivities""
                WHERE ""iActivityItemId"" = @iActivityItemId AND ""iWorkerId"" = @iWorkerId
                  AND ""dtStart"" <= @dtDate AND ""dtEnd"" > @dtDate
                  AND NOT (""iAddsLineId"" = @iAddsLineId AND ""iIndex"" = @iIndex)
                  AND ""iAddsLineId"" <> @iIgnore_AddsLineId",
                "@iActivityItemId", iActivityItemId, "@iAddsLineId", iAddsLineId, "@iIgnore_AddsLineId", iIgnore_AddsLineId,
                "@iIndex", iIndex, "@iWorkerId", iWorkerId, "@dtDate", dtDate);
        }

        /// <summary>
        /// Active schedule rows that fully contain the range, starting at or before dtStart and
        /// ending at or after dtEnd. A shift that covers only part of the range is not returned.
        /// </summary>
        public DataSet dsWorkersScheduler_byRange(short iActivityItemId, short iWorkerId, DateTime dtStart, DateTime dtEnd)
        {
            return dsFill(@"SELECT * FROM ""tblWorkersScheduler""
                WHERE ""iItemId"" = @iActivityItemId AND ""iWorkerId"" = @iWorkerId AND ""bActive""
                  AND ""dtStart"" <= @dtStart AND ""dtEnd"" >= @dtEnd",
                "@iActivityItemId", iActivityItemId, "@iWorkerId", iWorkerId, "@dtStart", dtStart, "@dtEnd", dtEnd);
        }
    }
}
