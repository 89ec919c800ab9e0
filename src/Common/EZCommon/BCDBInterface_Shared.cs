/*
 * Wraps fixed PostgreSQL queries over the booking tables in small methods that hand SQL text plus
 * alternating parameter-name/value arguments to dsFill for reads, or to iExecute for writes.
 * Nearly every query is scoped by iItemId. A recurring "@x = 0 OR column = @x" clause lets a zero
 * argument switch off the filter on that column. Shorter overloads forward to longer ones, filling
 * in zeros or a fixed early date. Inserts are ON CONFLICT upserts on the table's composite key,
 * and every write returns true when iExecute's result is above zero. Enum arguments are cast to
 * short before binding.
 */
using System;
using System.Data;

namespace EZCommon
{
    public partial class BCDBInterface
    {
        /// <summary>
        /// Returns every activity of one adds line in iIndex order. The three-argument overload
        /// below narrows this to a single iIndex.
        /// </summary>
        public DataSet dsActivities_ByAddsLine(short iItemId, int iAddsLineId)
        {
            return dsFill(@"SELECT * FROM ""tblActivities""
                WHERE ""iItemId"" = @iItemId AND ""iAddsLineId"" = @iAddsLineId
                ORDER BY ""iIndex""",
                "@iItemId", iItemId, "@iAddsLineId", iAddsLineId);
        }

        /// <summary>
        /// Adds an exact iIndex match. There is no ORDER BY, so row order is up to the database
        /// when several rows share the index.
        /// </summary>
        public DataSet dsActivities_ByAddsLine(short iItemId, int iAddsLineId, short iIndex)
        {
            return dsFill(@"SELECT * FROM ""tblActivities""
                WHERE ""iItemId"" = @iItemId AND ""iAddsLineId"" = @iAddsLineId AND ""iIndex"" = @iIndex",
                "@iItemId", iItemId, "@iAddsLineId", iAddsLineId, "@iIndex", iIndex);
        }

        /// <summary>
        /// iItemBranchId, iSubItemId and iRoomId are each optional filters, where 0 disables that
        /// filter. For example, (5, 0, 2, 0) returns every room of sub-item 2 in item 5 across all
        /// branches. The inner join to tblSubItems drops rooms whose sub-item row is missing. It
        /// also supplies bDorm and the branch column that the branch filter tests.
        /// </summary>
        public DataSet dsRooms(short iItemId, short iItemBranchId, int iSubItemId, int iRoomId)
        {
            return dsFill(@"SELECT R.""iItemId"", R.""iRoomId"", R.""iSubItemId"", R.""sRoomName"", R.""iSort"", S.""bDorm""
                FROM ""tblRooms"" R
                JOIN ""tblSubItems"" S ON S.""iItemId"" = R.""iItemId"" AND S.""iSubItemId"" = R.""iSubItemId""
                WHERE R.""iItemId"" = @iItemId
                  AND (@iItemBranchId = 0 OR S.""iItemBranchId"" = @iItemBranchId)
                  AND (@iSubItemId = 0 OR R.""iSubItemId"" = @iSubItemId)
                  AND (@iRoomId = 0 OR R.""iRoomId"" = @iRoomId)
                ORDER BY R.""iSort"", R.""iRoomId""",
                "@iItemId", iItemId, "@iItemBranchId", iItemBranchId, "@iSubItemId", iSubItemId, "@iRoomId", iRoomId);
        }

        /// <summary>
        /// Forwards zeros for worker type and active flag, so every worker of the item is returned.
        /// </summary>
        public DataSet dsServiceWorkers(short iItemId)
        {
            return dsServiceWorkers(iItemId, 0, 0);
        }

        /// <summary>
        /// A zero iWorkerType keeps all types. Any nonzero iActive keeps only rows whose bActive is
        /// true, while 0 returns active and inactive workers alike.
        /// </summary>
        public DataSet dsServiceWorkers(short iItemId, int iWorkerType, int iActive)
        {
            return dsFill(@"SELECT * FROM ""tblServiceWorkers""
                WHERE ""iItemId"" = @iItemId
                  AND (@iWorkerType = 0 OR ""iWorkerType"" = @iWorkerType)
                  AND (@iActive = 0 OR ""bActive"")
                ORDER BY ""iWorkerId""",
                "@iItemId", iItemId, "@iWorkerType", iWorkerType, "@iActive", iActive);
        }

        /// <summary>
        /// Ordered by iActivityId, unlike the two-argument overload further down, which sorts by
        /// iSort first.
        /// </summary>
        public DataSet dsActivitiesTypes(short iItemId)
        {
            return dsFill(@"SELECT * FROM ""tblActivitiesTypes"" WHERE ""iItemId"" = @iItemId ORDER BY ""iActivityId""",
                "@iItemId", iItemId);
        }

        /// <summary>
        /// Passes 0 as the middle argument of the three-argument overload and iSubItemId as the
        /// last.
        /// </summary>
        public DataSet dsSubItems(short iItemId, int iSubItemId)
        {
            return dsSubItems(iItemId, 0, iSubItemId);
        }

        /// <summary>
        /// Unfiltered room list for one item. sRoomName is repeated as sDesc, so the rows also
        /// expose a description column under that name.
        /// </summary>
        public DataSet dsRooms(short iItemId)
        {
            return dsFill(@"SELECT *, ""sRoomName"" AS ""sDesc"" FROM ""tblRooms"" WHERE ""iItemId"" = @iItemId ORDER BY ""iSort"", ""iRoomId""",
                "@iItemId", iItemId);
        }

        /// <summary>
        /// Returns only id and description pairs for one status type. The three-argument overload
        /// returns all columns for a single status id.
        /// </summary>
        public DataSet dstblStatus(short iItemId, string sType)
        {
            return dsFill(@"SELECT ""iStatusId"", ""sDesc"" FROM ""tblStatus""
                WHERE ""iItemId"" = @iItemId AND ""sType"" = @sType
                ORDER BY ""iStatusId""",
                "@iItemId", iItemId, "@sType", sType);
        }

        /// <summary>
        /// Wraps the first table of the result in a new DataView, so callers get rows in
        /// iNightIndex order without the surrounding DataSet.
        /// </summary>
        public DataView dvResNightPrice(short iItemId, int iReservationsLineId)
        {
            return new DataView(dsFill(@"SELECT * FROM ""tblResNightPrice""
                WHERE ""iItemId"" = @iItemId AND ""iReservationsLineId"" = @iReservationsLineId
                ORDER BY ""iNightIndex""",
                "@iItemId", iItemId, "@iReservationsLineId", iReservationsLineId).Tables[0]);
        }

        /// <summary>
        /// Upsert on the (iItemId, iJoinType, iLeftId, iRightId) key. A new pair is inserted; for
        /// an existing pair only sText and bActive are overwritten. A null sText is stored as an
        /// empty string.
        /// </summary>
        public bool tblJoinLine_InsUpd(short iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId, string sText, bool bActive)
        {
            return iExecute(@"INSERT INTO ""tblJoin"" (""iItemId"", ""iJoinType"", ""iLeftId"", ""iRightId"", ""sText"", ""bActive"")
                VALUES (@iItemId, @iJoinType, @iLeftId, @iRightId, @sText, @bActive)
                ON CONFLICT (""iItemId"", ""iJoinType"", ""iLeftId"", ""iRightId"")
                DO UPDATE SET ""sText"" = EXCLUDED.""sText"", ""bActive"" = EXCLUDED.""bActive""",
                "@iItemId", iItemId, "@iJoinType", (short)eJoinType, "@iLeftId", iLeftId, "@iRightId", iRightId,
                "@sText", sText ?? "", "@bActive", bActive) > 0;
        }

        /// <summary>
        /// Deletes the link identified by the same four-column key that tblJoinLine_InsUpd uses. It
        /// returns false when iExecute reports nothing above zero, such as when no link matched.
        /// </summary>
        public bool tblJoinLine_Del(short iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId, string sText)
        {
            return iExecute(@"DELETE FROM ""tblJoin""
                WHERE ""iItemId"" = @iItemId AND ""iJoinType"" = @iJoinType AND ""iLeftId"" = @iLeftId AND ""iRightId"" = @iRightId",
                "@iItemId", iItemId, "@iJoinType", (short)eJoinType, "@iLeftId", iLeftId, "@iRightId", iRightId) > 0;
        }

        /// <summary>
        /// ON CONFLICT in InsUpdtblRemarks requires a unique index on (iItemId, iRefType, iRefId),
        /// so this returns at most one row.
        /// </summary>
        public DataSet dstblRemarks(short iItemId, etblTextRefType_t etblTextRefType, int iRefId)
        {
            return dsFill(@"SELECT * FROM ""tblRemarks""
                WHERE ""iItemId"" = @iItemId AND ""iRefType"" = @iRefType AND ""iRefId"" = @iRefId",
                "@iItemId", iItemId, "@iRefType", (short)etblTextRefType, "@iRefId", iRefId);
        }

        /// <summary>
        /// Upserts the remark for that reference, replacing any earlier text. A null remark is
        /// stored as an empty string.
        /// </summary>
        public bool InsUpdtblRemarks(short iItemId, etblTextRefType_t etblTextRefType, int iRefId, string sRemark)
        {
            return iExecute(@"INSERT INTO ""tblRemarks"" (""iItemId"", ""iRefType"", ""iRefId"", ""sRemark"")
                VALUES (@iItemId, @iRefType, @iRefId, @sRemark)
                ON CONFLICT (""iItemId"", ""iRefType"", ""iRefId"") DO UPDATE SET ""sRemark"" = EXCLUDED.""sRemark""",
                "@iItemId", iItemId, "@iRefType", (short)etblTextRefType, "@iRefId", iRefId, "@sRemark", sRemark ?? "") > 0;
        }

        /// <summary>
        /// Same keying as dstblRemarks, applied to tblTexts.
        /// </summary>
        public DataSet dstblTexts(short iItemId, etblTextRefType_t etblTextRefType, int iRefId)
        {
            return dsFill(@"SELECT * FROM ""tblTexts""
                WHERE ""iItemId"" = @iItemId AND ""iRefType"" = @iRefType AND ""iRefId"" = @iRefId",
                "@iItemId", iItemId, "@iRefType", (short)etblTextRefType, "@iRefId", iRefId);
        }

        /// <summary>
        /// Upserts one text per reference under the same rules as InsUpdtblRemarks.
        /// </summary>
        public bool InsUpdtblTexts(short iItemId, etblTextRefType_t etblTextRefType, int iRefId, string sText)
        {
            return iExecute(@"INSERT INTO ""tblTexts"" (""iItemId"", ""iRefType"", ""iRefId"", ""sText"")
                VALUES (@iItemId, @iRefType, @iRefId, @sText)
                ON CONFLICT (""iItemId"", ""iRefType"", ""iRefId"") DO UPDATE SET ""sText"" = EXCLUDED.""sText""",
                "@iItemId", iItemId, "@iRefType", (short)etblTextRefType, "@iRefId", iRefId, "@sText", sText ?? "") > 0;
        }

        /// <summary>
        /// Returns the item itself plus every item whose iParentItemId points at it, so passing a
        /// parent id yields the whole group.
        /// </summary>
        public DataSet dsItems(short iItemId)
        {
            return dsFill(@"SELECT * FROM ""tblItems""
                WHERE ""iItemId"" = @iItemId OR ""iParentItemId"" = @iItemId
                ORDER BY ""iItemId""",
                "@iItemId", iItemId);
        }

        /// <summary>
        /// A zero agent id means all agents of the item.
        /// </summary>
        public DataSet dsAgents(short iItemId)
        {
            return dsAgents(iItemId, 0);
        }

        public DataSet dsAgents(short iItemId, short iAgentId)
        {
            return dsFill(@"SELECT * FROM ""tblAgents""
                WHERE ""iItemId"" = @iItemId AND (@iAgentId = 0 OR ""iAgentId"" = @iAgentId)
                ORDER BY ""iAgentId""",
                "@iItemId", iItemId, "@iAgentId", iAgentId);
        }

        /// <summary>
        /// Uses 1 January 2000 as the change cutoff, so only extras last updated before that date
        /// are left out.
        /// </summary>
        public DataSet dsExtraInfo(short iItemId, short iExtraId)
        {
            return dsExtraInfo(iItemId, iExtraId, new DateTime(2000, 1, 1));
        }

        /// <summary>
        /// The left joins resolve the sub-department description through the item's parent:
        /// departments are looked up under I.iParentItemId, not E.iItemId. When no department
        /// matches, sSubDeptDesc is an empty string rather than null. Only extras whose dtUpdate is
        /// on or after dtChangedSince are returned, and InsUpdExtra stamps that column with now()
        /// on every save.
        /// </summary>
        public DataSet dsExtraInfo(short iItemId, short iExtraId, DateTime dtChangedSince)
        {
            return dsFill(@"SELECT E.*, COALESCE(D.""sDesc"", '') AS ""sSubDeptDesc""
                FROM ""tblExtras"" E
                LEFT JOIN ""tblItems"" I ON I.""iItemId"" = E.""iItemId""
                LEFT JOIN ""tblExtrasDepartments"" D ON D.""iItemId"" = I.""iParentItemId"" AND D.""iDeptId"" = E.""iSubDeptId""
                WHERE E.""iItemId"" = @iItemId AND (@iExtraId = 0 OR E.""iExtraId"" = @iExtraId)
                  AND E.""dtUpdate"" >= @dtChangedSince
                ORDER BY E.""iSort"", E.""iExtraId""",
                "@iItemId", iItemId, "@iExtraId", iExtraId, "@dtChangedSince", dtChangedSince);
        }

        /// <summary>
        /// Returns selected columns of links changed since dtChangedSince. Here iLeftId 0 means
        /// every left id of the join type, unlike the int overload below, which has no wildcard.
        /// The result is the first table's DefaultView.
        /// </summary>
        public DataView dvTblJoin_ByLeftId(short iItemId, eJoinType_t eJoinType, short iLeftId, DateTime dtChangedSince)
        {
            return dsFill(@"SELECT ""iJoinType"", ""iLeftId"", ""iRightId"", ""sText"" FROM ""tblJoin""
                WHERE ""iItemId"" = @iItemId AND ""iJoinType"" = @iJoinType
                  AND (@iLeftId = 0 OR ""iLeftId"" = @iLeftId) AND ""dtUpdate"" >= @dtChangedSince
                ORDER BY ""iLeftId"", ""iRightId""",
                "@iItemId", iItemId, "@iJoinType", (short)eJoinType, "@iLeftId", iLeftId, "@dtChangedSince", dtChangedSince).Tables[0].DefaultView;
        }

        /// <summary>
        /// Shared prefix for the reservation-line queries. It ends with the iItemId condition and a
        /// trailing space so that callers can append "AND ..." clauses directly. iLineId repeats
        /// the line id under a generic name, and iStatus falls back to 1 when no matching order row
        /// exists.
        /// </summary>
        private const string sResLinesSelect = @"SELECT L.*, L.""iReservationsLineId"" AS ""iLineId"", COALESCE(O.""iStatus"", 1) AS ""iStatus""
                FROM ""tblResLines"" L
                LEFT JOIN ""tblOrders"" O ON O.""iItemId"" = L.""iItemId"" AND O.""iOrderId"" = L.""iOrderId"" AND O.""iLineType"" = L.""iLineType""
                WHERE L.""iItemId"" = @iItemId ";

        /// <summary>
        /// Returns one order header by its (item, order, line type) key.
        /// </summary>
        public DataSet dsResHeader(short iItemId, int iOrderId, short iLineType)
        {
            return dsFill(@"SELECT * FROM ""tblOrders"" WHERE ""iItemId"" = @iItemId AND ""iOrderId"" = @iOrderId AND ""iLineType"" = @iLineType",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineType", iLineType);
        }

        /// <summary>
        /// Compares only the date part of dtStart, so an order starting at any time of day on
        /// dtDate matches.
        /// </summary>
        public DataSet dsResHeader(short iItemId, DateTime dtDate)
        {
            return dsFill(@"SELECT * FROM ""tblOrders"" WHERE ""iItemId"" = @iItemId AND ""dtStart""::date = @dtDate::date
                ORDER BY ""iOrderId"", ""iLineType""",
                "@iItemId", iItemId, "@dtDate", dtDate);
        }

        /// <summary>
        /// BETWEEN is inclusive at both ends on dates. A range of 1 to 3 March returns orders
        /// starting on the 1st, 2nd or 3rd.
        /// </summary>
        public DataSet dsResHeader(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            return dsFill(@"SELECT * FROM ""tblOrders"" WHERE ""iItemId"" = @iItemId AND ""dtStart""::date BETWEEN @dtStart::date AND @dtEnd::date
                ORDER BY ""dtStart"", ""iOrderId"", ""iLineType""",
                "@iItemId", iItemId, "@dtStart", dtStart, "@dtEnd", dtEnd);
        }

        /// <summary>
        /// Looks up one line by iReservationsLineId through the shared select.
        /// </summary>
        public DataSet dsResLine(short iItemId, int iLineId)
        {
            return dsFill(sResLinesSelect + @"AND L.""iReservationsLineId"" = @iLineId",
                "@iItemId", iItemId, "@iLineId", iLineId);
        }

        /// <summary>
        /// Returns all lines of one order in line-id order.
        /// </summary>
        public DataSet dsResLines(short iItemId, int iOrderId, short iLineType)
        {
            return dsFill(sResLinesSelect + @"AND L.""iOrderId"" = @iOrderId AND L.""iLineType"" = @iLineType ORDER BY L.""iReservationsLineId""",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineType", iLineType);
        }

        /// <summary>
        /// Overlap test at date precision, inclusive on both sides. A line from 3 to 5 March is
        /// returned for a range of 5 to 10 March, but not for 6 to 10 March.
        /// </summary>
        public DataSet dsResLines(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            return dsFill(sResLinesSelect + @"AND L.""dtStart""::date <= @dtEnd::date AND L.""dtEnd""::date >= @dtStart::date ORDER BY L.""iReservationsLineId""",
                "@iItemId", iItemId, "@dtStart", dtStart, "@dtEnd", dtEnd);
        }

        /// <summary>
        /// Each dsAdds overload adds iLineId and iReservationLineId aliases, so consumers can read
        /// the same column names that the reservation-line and income queries expose.
        /// </summary>
        public DataSet dsAdds(short iItemId, int iLineId)
        {
            return dsFill(@"SELECT *, ""iAddsLineId"" AS ""iLineId"", ""iReservationsLineId"" AS ""iReservationLineId"" FROM ""tblAdds"" WHERE ""iItemId"" = @iItemId AND ""iAddsLineId"" = @iLineId",
                "@iItemId", iItemId, "@iLineId", iLineId);
        }

        /// <summary>
        /// Matches adds whose dtValue falls on the same calendar date, ignoring time of day.
        /// </summary>
        public DataSet dsAdds(short iItemId, DateTime dtValue)
        {
            return dsFill(@"SELECT *, ""iAddsLineId"" AS ""iLineId"", ""iReservationsLineId"" AS ""iReservationLineId"" FROM ""tblAdds"" WHERE ""iItemId"" = @iItemId AND ""dtValue""::date = @dtValue::date ORDER BY ""iAddsLineId""",
                "@iItemId", iItemId, "@dtValue", dtValue);
        }

        public DataSet dsAdds(short iItemId, int iOrderId, short iLineType)
        {
            return dsFill(@"SELECT *, ""iAddsLineId"" AS ""iLineId"", ""iReservationsLineId"" AS ""iReservationLineId"" FROM ""tblAdds"" WHERE ""iItemId"" = @iItemId AND ""iOrderId"" = @iOrderId AND ""iLineType"" = @iLineType ORDER BY ""iAddsLineId""",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineType", iLineType);
        }

        /// <summary>
        /// Same filter as the three-argument dsActivities_ByAddsLine.
        /// </summary>
        public DataSet dsActivities(short iItemId, int iAddsLineId, short iIndex)
        {
            return dsFill(@"SELECT * FROM ""tblActivities"" WHERE ""iItemId"" = @iItemId AND ""iAddsLineId"" = @iAddsLineId AND ""iIndex"" = @iIndex",
                "@iItemId", iItemId, "@iAddsLineId", iAddsLineId, "@iIndex", iIndex);
        }

        /// <summary>
        /// Returns activities starting on one calendar date, ordered by start time, then adds line,
        /// then index.
        /// </summary>
        public DataSet dsActivities(short iItemId, DateTime dtDate)
        {
            return dsFill(@"SELECT * FROM ""tblActivities"" WHERE ""iItemId"" = @iItemId AND ""dtStart""::date = @dtDate::date
                ORDER BY ""dtStart"", ""iAddsLineId"", ""iIndex""",
                "@iItemId", iItemId, "@dtDate", dtDate);
        }

        /// <summary>
        /// A zero iActivityId returns every type, sorted by iSort and then by id.
        /// </summary>
        public DataSet dsActivitiesTypes(short iItemId, short iActivityId)
        {
            return dsFill(@"SELECT * FROM ""tblActivitiesTypes""
                WHERE ""iItemId"" = @iItemId AND (@iActivityId = 0 OR ""iActivityId"" = @iActivityId) ORDER BY ""iSort"", ""iActivityId""",
                "@iItemId", iItemId, "@iActivityId", iActivityId);
        }

        /// <summary>
        /// A zero iWorkerId returns every worker of the item. Unlike the three-argument overload,
        /// this one applies no active or type filter.
        /// </summary>
        public DataSet dsServiceWorkers(short iItemId, short iWorkerId)
        {
            return dsFill(@"SELECT * FROM ""tblServiceWorkers""
                WHERE ""iItemId"" = @iItemId AND (@iWorkerId = 0 OR ""iWorkerId"" = @iWorkerId) ORDER BY ""iWorkerId""",
                "@iItemId", iItemId, "@iWorkerId", iWorkerId);
        }

        /// <summary>
        /// Forwards a zero user id, so all users of the item are returned.
        /// </summary>
        public DataSet dsUsers(short iItemId)
        {
            return dsUsers(iItemId, 0);
        }

        public DataSet dsUsers(short iItemId, int iUserId)
        {
            return dsFill(@"SELECT * FROM ""tblUsers""
                WHERE ""iItemId"" = @iItemId AND (@iUserId = 0 OR ""iUserId"" = @iUserId) ORDER BY ""iUserId""",
                "@iItemId", iItemId, "@iUserId", iUserId);
        }

        /// <summary>
        /// Forwards zeros for both remaining arguments of the three-argument overload.
        /// </summary>
        public DataSet dsSubItems(short iItemId)
        {
            return dsSubItems(iItemId, 0, 0);
        }

        /// <summary>
        /// Returns every link of one join type for the item, grouped by left id.
        /// </summary>
        public DataSet dsTblJoin(short iItemId, eJoinType_t eJoinType)
        {
            return dsFill(@"SELECT * FROM ""tblJoin"" WHERE ""iItemId"" = @iItemId AND ""iJoinType"" = @iJoinType ORDER BY ""iLeftId"", ""iRightId""",
                "@iItemId", iItemId, "@iJoinType", (short)eJoinType);
        }

        /// <summary>
        /// Returns all right-hand links of one left id, in right-id order.
        /// </summary>
        public DataSet dsTblJoin_ByLeftId(short iItemId, eJoinType_t eJoinType, int iLeftId)
        {
            return dsFill(@"SELECT * FROM ""tblJoin"" WHERE ""iItemId"" = @iItemId AND ""iJoinType"" = @iJoinType AND ""iLeftId"" = @iLeftId ORDER BY ""iRightId""",
                "@iItemId", iItemId, "@iJoinType", (short)eJoinType, "@iLeftId", iLeftId);
        }

        /// <summary>
        /// Exact four-column key lookup, matching the key that tblJoinLine_InsUpd upserts on.
        /// </summary>
        public DataSet dsTblJoin_ByLeftId_n_RightId(short iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId)
        {
            return dsFill(@"SELECT * FROM ""tblJoin""
                WHERE ""iItemId"" = @iItemId AND ""iJoinType"" = @iJoinType AND ""iLeftId"" = @iLeftId AND ""iRightId"" = @iRightId",
                "@iItemId", iItemId, "@iJoinType", (short)eJoinType, "@iLeftId", iLeftId, "@iRightId", iRightId);
        }

        /// <summary>
        /// Flattens invoices to one row per invoice line, with the header columns repeated; an
        /// invoice with three lines yields three rows. Both tables have cAmount and cDiscount, so
        /// these are renamed with IH_ and IL_ prefixes to keep them apart. Zero iResItemId and zero
        /// iExtraId each disable their filter. A nonzero iExtraId matches only lines whose iRefType
        /// is in the listed set. The trailing space lets callers append AND clauses.
        /// </summary>
        private const string sInvoiceHeaderLinesSelect = @"SELECT H.""iItemId"", H.""iInvoiceInternalKey"", H.""iInvoiceId"", H.""iInvoiceType"", H.""iHPIndex"", H.""iResItemId"",
                    H.""iOrderId"", H.""iBaseDocType"", H.""iBaseDocId"", H.""iClientId"", H.""iSalesSegment"", H.""bClientNoVat"", H.""bPriceWithNoVat"",
                    H.""iCurrency"", H.""cExchangeRate"", H.""cDiscount"", H.""cAmount"" AS ""IH_cAmount"", H.""dtValue"", H.""dtCreated"",
                    L.""iLineId"", L.""iRefType"", L.""iRefId"", L.""iRefId2"", L.""iItemInternalKey"", L.""iRefRoomId"", L.""sLineDesc"", L.""iQty"",
                    L.""cUnitPrice"", L.""cAmount"" AS ""IL_cAmount"", L.""cDiscount"" AS ""IL_cDiscount"", L.""cVat"", L.""cLineAmount"",
                    L.""cLineAmount_NoVat"", L.""iAttribution""
                FROM ""tblInvoiceHeader"" H
                JOIN ""tblInvoiceLines"" L ON L.""iItemId"" = H.""iItemId"" AND L.""iInvoiceInternalKey"" = H.""iInvoiceInternalKey""
                WHERE H.""iItemId"" = @iInvoiceItemId
                  AND (@iResItemId = 0 OR H.""iResItemId"" = @iResItemId)
                  AND (@iExtraId = 0 OR (L.""iRefType"" IN (2, 8, 11, 12, 13) AND L.""iItemInternalKey"" = @iExtraId)) ";

        /// <summary>
        /// dtCreated is compared half-open, so passing midnight of the day after the last wanted
        /// day includes that whole day. Ordering by header key keeps each invoice's lines together.
        /// </summary>
        public DataSet dsInvoiceHeaderLines(short iInvoiceItemId, DateTime dtStart, DateTime dtEnd, short iResItemId, short iExtraId)
        {
            return dsFill(sInvoiceHeaderLinesSelect + @"AND H.""dtCreated"" >= @dtStart AND H.""dtCreated"" < @dtEnd
                ORDER BY H.""iInvoiceInternalKey"", L.""iLineId""",
                "@iInvoiceItemId", iInvoiceItemId, "@dtStart", dtStart, "@dtEnd", dtEnd, "@iResItemId", iResItemId, "@iExtraId", iExtraId);
        }

        /// <summary>
        /// No wildcard here: an iLeftId of 0 matches only links stored with left id 0.
        /// </summary>
        public DataView dvTblJoin_ByLeftId(short iItemId, eJoinType_t eJoinType, int iLeftId)
        {
            return dsFill(@"SELECT * FROM ""tblJoin""
                WHERE ""iItemId"" = @iItemId AND ""iJoinType"" = @iJoinType AND ""iLeftId"" = @iLeftId
                ORDER BY ""iRightId""",
                "@iItemId", iItemId, "@iJoinType", (short)eJoinType, "@iLeftId", iLeftId).Tables[0].DefaultView;
        }

        /// <summary>
        /// Mirror of the overload above, keyed on the right id and sorted by left id.
        /// </summary>
        public DataView dvTblJoin_ByRightId(short iItemId, eJoinType_t eJoinType, int iRightId)
        {
            return dsFill(@"SELECT * FROM ""tblJoin""
                WHERE ""iItemId"" = @iItemId AND ""iJoinType"" = @iJoinType AND ""iRightId"" = @iRightId
                ORDER BY ""iLeftId""",
                "@iItemId", iItemId, "@iJoinType", (short)eJoinType, "@iRightId", iRightId).Tables[0].DefaultView;
        }

        /// <summary>
        /// Returns the full row of one status id within a status type.
        /// </summary>
        public DataSet dstblStatus(short iItemId, string sType, int iStatusId)
        {
            return dsFill(@"SELECT * FROM ""tblStatus""
                WHERE ""iItemId"" = @iItemId AND ""sType"" = @sType AND ""iStatusId"" = @iStatusId",
                "@iItemId", iItemId, "@sType", sType, "@iStatusId", iStatusId);
        }
    }
}
