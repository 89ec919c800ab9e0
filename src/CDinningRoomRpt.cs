/*
 * Builds a dining room report of adult, child and infant counts per meal column and per date from
 * reservation, nightly-meal and kitchen-remark queries on BCDBInterface, and renders it as XML or
 * as an EZCommon.CMealsRpt. Init fixes the range, grouping and meal columns and gives aDates one
 * empty node per date. Fill then finds or creates a line per order, or per sub item, order and
 * reservation line in the by-room groupings, and adds counts into that line's meal columns. GetXml
 * and Fill_CMealsRpt only read what Fill left in aDates, so the call order is constructor, Init,
 * Fill, then output.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using EZCommon;

namespace GalvaRix
{
    /// <summary>
    /// Holds one report's state between calls: the meal columns, the day nodes in aDates and lookup
    /// tables loaded on demand. Column index i of every line's aaMeals matches index i of
    /// _MealsTyps.lstMealsHeader, because each new line is given exactly one CRoomMeal per header
    /// when it is created. Fill, GetXml and Fill_CMealsRpt all index meals by that shared position,
    /// so the header list must not change between Fill and output.
    /// </summary>
    public class CDinningRoomRpt2
    {
        /// <summary>
        /// Single data access object for every query in the class: meal columns, report rows,
        /// per-night prices, special boards, meal codes, client names, kitchen remarks, sub items,
        /// rooms, sales segment names and translations.
        /// </summary>
        private EZCommon.BCDBInterface _DBInterface;

        //-- options ------------------------
        public Array aDates;

        /// <summary>
        /// Meal columns, created and filled only by the first Init call on this instance. Later
        /// Init calls keep this list, so a second Init with another grouping or another single meal
        /// still reports the columns chosen the first time.
        /// </summary>
        private CMealsTypes _MealsTyps;

        /// <summary>
        /// Read-only access to the meal columns; it is null until Init has run once.
        /// </summary>
        public CMealsTypes MealsTyps
        {
            get { return _MealsTyps; }

        }

        /// <summary>
        /// Report range. Fill walks dates from _dtStart up to but not including _dtEnd, or up to
        /// and including _dtEnd in ByRoom; GetXml and Fill_CMealsRpt always stop before _dtEnd.
        /// </summary>
        private DateTime _dtStart, _dtEnd;
        /// <summary>
        /// Number of day nodes Init creates. ByRoom gets one node more than the whole-day
        /// difference, so even the last printed date has a following node from which dinner counts
        /// can be read.
        /// </summary>
        private int _iDays;
        /// <summary>
        /// Grouping chosen in Init. It decides the key used to find a line in Fill (order only, or
        /// sub item plus order plus reservation line for the by-room groupings) and which section
        /// layout GetXml writes.
        /// </summary>
        private eDinningRoomGroupBy_t _eGroupBy;
        private ArrayList _lstRooms;
        /// <summary>
        /// Sub item table, loaded by SetSubItemName on its first call and kept for the life of the
        /// instance; Init does not reload it.
        /// </summary>
        private DataSet _dsSubItems;
        /// <summary>
        /// Room table, loaded by SetSubItemName on its first call together with _dsSubItems and
        /// likewise kept for the life of the instance.
        /// </summary>
        private DataSet _dsRoomNames;
        /// <summary>
        /// Item id set by Init and passed to the report queries, meal code, special board, kitchen
        /// remark and room lookups. Per-night price lookups use the iItemId column of each row
        /// instead.
        /// </summary>
        private short _iItemId;

        /// <summary>
        /// Date of the last kitchen remark written by WriteKitchenRemark_To_Xml. It starts ten
        /// years before construction time so that the first date written differs from it and clears
        /// the list below.
        /// </summary>
        DateTime _dtLast_WriteKitchenRemark = DateTime.Now.AddYears(-10);
        /// <summary>
        /// Order ids whose kitchen remark was already written for _dtLast_WriteKitchenRemark. Both
        /// fields belong to the instance rather than to a single GetXml call, so they carry over
        /// from one call to the next.
        /// </summary>
        List<int> _lstOrderIds_WriteKitchenRemark = new List<int>();

        ///////////////////////////////////////////////////
        public CDinningRoomRpt2(EZCommon.BCDBInterface a_DBInterface)
        {
            // The constructor only stores the interface; aDates and the meal columns stay null
            // until Init runs, and Fill, GetXml and Fill_CMealsRpt all depend on both.
            _DBInterface = a_DBInterface;
        }
        ///////////////////////////////////////////////////
        public void Init(short iItemId, EZCommon.eLang_t eLang, eDinningRoomGroupBy_t a_eGroupBy, DateTime a_dtStart, DateTime a_dtEnd)
        {
            // Short form of Init. For ByRoomSingleMeal the meal kept is extra type 1 with extra id
            // 0; every other grouping passes 0 and 0, which the single-meal filter in the long
            // form never reads.
            Init(iItemId, eLang, a_eGroupBy, a_dtStart, a_dtEnd, a_eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal ? 1 : 0, 0);
        }
        ///////////////////////////////////////////////////
        public void Init(short iItemId, EZCommon.eLang_t eLang, eDinningRoomGroupBy_t a_eGroupBy, DateTime a_dtStart, DateTime a_dtEnd, int iExtraType, int iExtraId)
        {
            // Sets the range and grouping, loads the meal columns on the first call only, and
            // replaces aDates with fresh empty nodes. Because aDates is rebuilt every time,
            // calling Init again throws away every line and count a previous Fill added.
            _iItemId = iItemId;
            _dtStart = a_dtStart;
            _dtEnd = a_dtEnd;
            _eGroupBy = a_eGroupBy;

            // The eRpt_t passed to Fill comes from the first call's grouping: ByRoom requests the
            // by-room column set, and every other grouping, ByRoomSingleMeal included, requests
            // the by-order set.
            if (_MealsTyps == null)
            {
                _MealsTyps = new CMealsTypes();
                _MealsTyps.Fill(iItemId, _DBInterface, eLang, dt.Now(), _eGroupBy == eDinningRoomGroupBy_t.ByRoom ? eRpt_t.DinningRoom_ByRoom : eRpt_t.DinningRoom_ByOrder);
                //keep only the requested meal
                if (_eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
                {
                    // Shrinks the header list to one entry: a head that does not match is removed
                    // from the front, and once the head matches, entries are removed from the
                    // back. Example: headers [A, B, C] with B matching: A goes, B becomes the
                    // head, C goes, leaving [B]. When no header matches, each head is dropped in
                    // turn and the last header remains. A list with zero or one header is left
                    // untouched.
                    while (_MealsTyps.lstMealsHeader.Count > 1)
                    {
                        if (_MealsTyps.lstMealsHeader[0].iExtraType == iExtraType && _MealsTyps.lstMealsHeader[0].iExtraId == iExtraId)
                        {
                            _MealsTyps.lstMealsHeader.RemoveAt(_MealsTyps.lstMealsHeader.Count - 1);
                        }
                        else
                        {
                            _MealsTyps.lstMealsHeader.RemoveAt(0);
                        }
                    }
                }
            }

            // ByRoom keeps one extra day node. With _dtEnd two days after _dtStart, ByRoom gets 3
            // nodes and every other grouping 2. Fill's loops reach _dtEnd itself only in ByRoom,
            // and GetXml's ByRoom section reads the node after each printed date for dinner.
            if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom)
            {
                _iDays = (_dtEnd.AddDays(1) - _dtStart).Days;
            }
            else
            {
                _iDays = (_dtEnd - _dtStart).Days;
            }
            // A negative day count makes Array.CreateInstance throw. Equal start and end dates
            // give zero nodes outside ByRoom and one node in ByRoom.
            aDates = Array.CreateInstance(typeof(CDinningRoomRpt_DateNode),
                              _iDays);

            //enter all numbers start at the first
            CDinningRoomRpt_DateNode DateNode;
            int i;
            // Node i stands for _dtStart plus i days. Fill finds a date's node by subtracting
            // _dtStart and taking whole days, and the output methods walk the nodes by the same
            // index, so node order must stay equal to date order.
            for (i = 0; i < aDates.Length; i++)
            {
                DateNode = new CDinningRoomRpt_DateNode();
                DateNode.dtDate = (_dtStart).AddDays(i);
                DateNode.lstValues = new List<CDinningRoomRpt2_Line>();
                aDates.SetValue(DateNode, i);
            }

        }

        public void Fill()
        {
            // Unfiltered fill: the order and reservation line filter ids are 0 and the caller name
            // is empty, so no per-reservation-line detail is collected in lstLines.
            Fill(false, 0, false, 0, "");
        }
        ///////////////////////////////////////////////////
        public void Fill(bool bFilterByOrderId, int iFilterByOrderId, bool bFilterByReservationsLineId, int iFilterByReservationsLineId, string sCaller)
        {
            // Adds counts into aDates in three stages for each date: board meals of the previous
            // night, meal flags of the current night, and finally the current night's reservations
            // followed by four kitchen-remark queries. Each stage finds the date's line with
            // GetLine and creates it when missing, so all rows of one key land on one line. Counts
            // are only ever added to and never reset, so a second Fill without a new Init adds the
            // same rows again on top of the first.
            CRoomMeal Meal;
            CMealsCodes MealCodes = null;
            CDinningRoomRpt_DateNode DateNode, DateNodePlus = null;
            CDinningRoomRpt2_Line Line = null;
            CDinningRoomRpt2_Line Line_Next = null;
            int i, j, k, l, iFirstNight;
            DataSet ds;
            int iOrderId = 0;
            int iReservationsLineId = 0;
            int iAddsLineId;
            int iSubItemId;
            short iItemId;
            short iRoomId, iResLineId, iBlockSort, iMealType, iAdults;
            short iChilds, iInfants, iAdultsCountInPrice, iChildsCountInPrice, iInfantsCountInPrice, iSalesSegment;
            int iMealIndex, iMeals;
            int iClientId;
            string sClientName, sRemark, sORemark = "", sOPrivateRemark = "";
            bool bKitchenRemarksRpt = false;
            bool bFilterOrders = false;
            int iBoardBase;
            short iExtraId;
            DateTime dt, dt_End, dtStart, dtEnd;
            TimeSpan ts;
            // Special board definitions are loaded once for the whole fill and then looked up by
            // board id wherever iBoardBase reaches the special range.
            CSpecialBoards specialBoards = new CSpecialBoards(_iItemId, _DBInterface);
            CSpecialBoard Board;
            // Maps client id to the full name read through oClient. The client name column of each
            // row is read but then replaced by the name from this map, so every line of a client
            // shows the same name however the row spelled it.
            Dictionary<int, string> dicClients = new Dictionary<int, string>();

            // One CClientLight is reused for every client: the map stores whatever sFullName
            // returns right after iClientId has been set. It is built for the parent item returned
            // by WhoAmI for _iItemId, not for _iItemId itself.
            CClientLight oClient = new CClientLight(_DBInterface.WhoAmI(_iItemId).iParentItemId, _DBInterface);

            // Only the Restaurant caller collects per-reservation-line detail in
            // CRoomMeal.lstLines. With an order filter it also sets bFilterOrders, which skips the
            // previous-night and nightly stages and the first three queries of the final stage,
            // leaving only the two remark queries that run when no reservation line filter is
            // given.
            if (sCaller == "Restaurant")
            {
                bKitchenRemarksRpt = true;
                //on the room section we want to filter only the orders
                if (bFilterByOrderId)
                {
                    bFilterOrders = true;
                }
            }
            // Any exception from this point ends the fill silently, leaving aDates with every line
            // and count added before the failing row.
            try
            {
                #region ReservationsMeals
                // Previous-night stage. The loop reaches _dtEnd itself only in ByRoom, which
                // matches the extra node Init created there; iFirstNight is the node index of dt.
                for (dt = _dtStart; !bFilterOrders && dt < (_eGroupBy == eDinningRoomGroupBy_t.ByRoom ? _dtEnd.AddDays(1) : _dtEnd); dt = dt.AddDays(1))
                {
                    ts = dt - _dtStart;
                    iFirstNight = ts.Days;
                    DateNode = (CDinningRoomRpt_DateNode)aDates.GetValue(iFirstNight);
                    // The query is made for the night before dt, so board meals granted after that
                    // night are booked on dt's node. The filter ids are passed to every query
                    // whatever bFilterByOrderId is, and bFilterByOrderId itself is read only in
                    // the Restaurant check above.
                    dt_End = dt.AddDays(-1);
                    ds = _DBInterface.dsMealsRpt_Step(_iItemId, EZCommon.eMealsRpt_Fill_t.ReservationsMeals, dt_End, iFilterByOrderId, iFilterByReservationsLineId);
                    for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        // Reset for each row so that a missing or unconvertible iBoardBase column
                        // leaves 0, meaning no board meals, instead of the previous row's board.
                        iBoardBase = 0;
                        iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
                        try
                        {
                            // Rows without a usable iSalesSegment count as segment 0, which the
                            // sales-segment view of GetXml labels as having no segment.
                            iSalesSegment = Convert.ToInt16(ds.Tables[0].Rows[i]["iSalesSegment"]);
                        }
                        catch
                        {
                            iSalesSegment = 0;
                        }
                        iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                        try
                        {
                            // Order remarks are optional columns. When reading them fails,
                            // sORemark and sOPrivateRemark keep the values of the previous row,
                            // because they are not reset for each row.
                            sORemark = ds.Tables[0].Rows[i]["sORemark"].ToString();
                            sOPrivateRemark = ds.Tables[0].Rows[i]["sOPrivateRemark"].ToString();
                        }
                        catch
                        {

                        }
                        iSubItemId = Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
                        iReservationsLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationsLineId"]);
                        iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
                        iResLineId = Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);
                        iBlockSort = Convert.ToInt16(ds.Tables[0].Rows[i]["iBlockSort"]);
                        // ByRes shows the order's client and every other grouping the client of
                        // the reservation row; either id is then resolved to a name through
                        // dicClients.
                        if (_eGroupBy == eDinningRoomGroupBy_t.ByRes)
                        {
                            iClientId = Convert.ToInt32(ds.Tables[0].Rows[i]["iO_ClientId"]);
                            sClientName = ds.Tables[0].Rows[i]["sOrderClientName"].ToString();
                        }
                        else
                        {
                            iClientId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClientId"]);
                            sClientName = ds.Tables[0].Rows[i]["sClientName"].ToString();
                        }
                        if (!dicClients.ContainsKey(iClientId))
                        {
                            oClient.iClientId = Convert.ToInt32(iClientId);
                            dicClients.Add(iClientId, oClient.sFullName);
                        }
                        sClientName = dicClients[iClientId];

                        try
                        {
                            // A failed read keeps the 0 set at the top of this row, so the row
                            // adds no board meals.
                            iBoardBase = Convert.ToInt32(ds.Tables[0].Rows[i]["iBoardBase"]);
                        }
                        catch
                        {

                        }
                        // Only rows with iMeals equal to -1 are used in this stage; their meals
                        // come from the board base, and rows with any other value add nothing
                        // here.
                        iMeals = Convert.ToInt32(ds.Tables[0].Rows[i]["iMeals"]);

                        dtStart = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"]);
                        dtEnd = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtEnd"]);

                        dtStart = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"]);
                        iAdults = Convert.ToInt16(ds.Tables[0].Rows[i]["iAdults"]);
                        iChilds = Convert.ToInt16(ds.Tables[0].Rows[i]["iChilds"]);
                        iInfants = Convert.ToInt16(ds.Tables[0].Rows[i]["iInfants"]);

                        if (iMeals == -1)
                        {
                            // The by-room groupings key a line on sub item, order and reservation
                            // line, so each room of an order keeps its own line. Every other
                            // grouping merges all rows of an order into one line per date.
                            if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
                            {
                                Line = GetLine(iFirstNight, iSubItemId, iOrderId, iResLineId);
                            }
                            else
                            {
                                Line = GetLine(iFirstNight, iOrderId);
                            }

                            //if not exists I need to create it
                            if (Line == null)
                            {
                                // A new line gets one empty CRoomMeal per meal column, so
                                // aaMeals[i] lines up with lstMealsHeader[i]. Identity fields and
                                // remarks come from the row that created the line; later rows with
                                // the same key do not change them.
                                Line = new CDinningRoomRpt2_Line();
                                Line.aaMeals = new List<CRoomMeal>();
                                for (k = 0; k < _MealsTyps.lstMealsHeader.Count; k++)
                                {
                                    Line.aaMeals.Add(new CRoomMeal());
                                }
                                Line.iSalesSegment = iSalesSegment;
                                Line.iOrderId = iOrderId;
                                Line.iSubItemId = iSubItemId;
                                Line.iResLineId = iResLineId;
                                Line.iRoomId = iRoomId;
                                Line.iBlockSort = iBlockSort;
                                if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
                                {
                                    // Room type name, room name and iSort are resolved only for
                                    // the by-room groupings.
                                    SetSubItemName(ref Line);
                                }
                                Line.sClientName = sClientName;
                                Line.sORemark = sORemark;
                                Line.sOPrivateRemark = sOPrivateRemark;

                                // The line is added to dt's node before any meal is booked, so a
                                // row whose board adds nothing still leaves a line with all
                                // columns at zero.
                                DateNode.lstValues.Add(Line);
                            }
                            // Board ids below Board_CustomSpecial are tested bit by bit; higher
                            // ids name a special board defined in CSpecialBoards. Values 0 and 1
                            // carry no meals in this branch.
                            if (iBoardBase < Convert.ToInt32(eBoardBase_t.Board_CustomSpecial))
                            {
                                if (iBoardBase > 1)
                                {
                                    //full
                                    if ((iBoardBase & 2) > 0)
                                    {
                                        // A row with only infants adds nothing: infants are booked
                                        // only next to at least one adult or child.
                                        if (iAdults > 0 || iChilds > 0)
                                        {
                                            iMealIndex = _MealsTyps.GetMealTypeIndex(1, 0);
                                            // A negative index from GetMealTypeIndex skips the
                                            // meal, so no column of the line is touched for that
                                            // meal type.
                                            if (iMealIndex > -1)
                                            {
                                                // Both the served counts and the _IncludeInPrice
                                                // counts grow here. Kitchen-remark rows later add
                                                // only to the served counts, so a meal's served
                                                // count can end up above its in-price count.
                                                Meal = Line.aaMeals[iMealIndex];
                                                Meal.iAdults += iAdults;
                                                Meal.iChilds += iChilds;
                                                Meal.iInfants += iInfants;
                                                Meal.iAdults_IncludeInPrice += iAdults;
                                                Meal.iChilds_IncludeInPrice += iChilds;
                                                Meal.iInfants_IncludeInPrice += iInfants;
                                                // For the Restaurant caller each contribution is
                                                // also kept as a CRoomMealLines entry with its
                                                // adults, children and reservation line id, so a
                                                // total can be broken down by reservation line.
                                                // lstLines is created on its first use.
                                                if (bKitchenRemarksRpt)
                                                {
                                                    CRoomMealLines RoomMeals = new CRoomMealLines();
                                                    RoomMeals.iAdults = iAdults;
                                                    RoomMeals.iChilds = iChilds;
                                                    try
                                                    {
                                                        RoomMeals.iReservationsLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationsLineId"]);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    // lstLines starts as null on a fresh CRoomMeal in
                                                    // this code path, so it is created on the first
                                                    // entry and shared by every later entry for the same
                                                    // meal.
                                                    if (Meal.lstLines == null)
                                                    {
                                                        Meal.lstLines = new ArrayList();
                                                    }
                                                    Meal.lstLines.Add(RoomMeals);
                                                }
                                            }
                                        }
                                    }

                                    if ((iBoardBase & 4) > 0)
                                    {
                                        //halfdinner
                                        if (iAdults > 0 || iChilds > 0)
                                        {
                                            // Same booking as bit 2 but for meal type 2; a row
                                            // with both bits passes through both blocks
                                            // independently.
                                            iMealIndex = _MealsTyps.GetMealTypeIndex(2, 0);
                                            if (iMealIndex > -1)
                                            {
                                                Meal = Line.aaMeals[iMealIndex];
                                                Meal.iAdults += iAdults;
                                                Meal.iChilds += iChilds;
                                                Meal.iInfants += iInfants;
                                                Meal.iAdults_IncludeInPrice += iAdults;
                                                Meal.iChilds_IncludeInPrice += iChilds;
                                                Meal.iInfants_IncludeInPrice += iInfants;
                                                if (bKitchenRemarksRpt)
                                                {
                                                    CRoomMealLines RoomMeals = new CRoomMealLines();
                                                    RoomMeals.iAdults = iAdults;
                                                    RoomMeals.iChilds = iChilds;
                                                    try
                                                    {
                                                        RoomMeals.iReservationsLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationsLineId"]);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    if (Meal.lstLines == null)
                                                    {
                                                        Meal.lstLines = new ArrayList();
                                                    }
                                                    Meal.lstLines.Add(RoomMeals);

                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            else
                            {
                                //special board
                                try
                                {
                                    // Any error while reading the special board drops all of this
                                    // row's special-board meals, but the fill continues with the
                                    // next row.
                                    Board = specialBoards.GetBoard(Convert.ToInt16(iBoardBase));
                                    if (Board != null && Board.aMeals.Count > 0)
                                    {
                                        for (j = 0; j < Board.aMeals.Count; j++)
                                        {
                                            CMealParams MealParams = (CMealParams)Board.aMeals[j];

                                            // Only meals flagged Tomorrow count in this stage,
                                            // because the row belongs to the previous night; meals
                                            // flagged Today of the same board are booked by the
                                            // current-night stage.
                                            if (MealParams.iMealFlag == Convert.ToInt16(BCSpecialBoards.eMealFlag_t.Tomorrow))
                                            {
                                                // The special board names each meal by extra type
                                                // and extra id, so it can reach any column,
                                                // including extra meals that bit tests cannot
                                                // express.
                                                iMealIndex = _MealsTyps.GetMealTypeIndex(MealParams.iExtraType, MealParams.iExtraId);
                                                if (iMealIndex > -1)
                                                {
                                                    Meal = Line.aaMeals[iMealIndex];
                                                    Meal.iAdults += iAdults;
                                                    Meal.iChilds += iChilds;
                                                    Meal.iInfants += iInfants;
                                                    Meal.iAdults_IncludeInPrice += iAdults;
                                                    Meal.iChilds_IncludeInPrice += iChilds;
                                                    Meal.iInfants_IncludeInPrice += iInfants;
                                                    if (bKitchenRemarksRpt)
                                                    {
                                                        CRoomMealLines RoomMeals = new CRoomMealLines();
                                                        RoomMeals.iAdults = iAdults;
                                                        RoomMeals.iChilds = iChilds;
                                                        try
                                                        {
                                                            RoomMeals.iReservationsLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationsLineId"]);
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        if (Meal.lstLines == null)
                                                        {
                                                            Meal.lstLines = new ArrayList();
                                                        }
                                                        Meal.lstLines.Add(RoomMeals);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                }

                //Nightly Meals
                for (dt = _dtStart; !bFilterOrders && dt < (_eGroupBy == eDinningRoomGroupBy_t.ByRoom ? _dtEnd.AddDays(1) : _dtEnd); dt = dt.AddDays(1))
                {
                    // Nightly stage: rows for night dt whose meals are given as bit flags in
                    // iMeals, booked on dt's own node.
                    ts = dt - _dtStart;
                    iFirstNight = ts.Days;

                    DateNode = (CDinningRoomRpt_DateNode)aDates.GetValue(iFirstNight);

                    // Queried with dt itself, not the previous night as in the first stage.
                    ds = _DBInterface.dsMealsRpt_Step(_iItemId, EZCommon.eMealsRpt_Fill_t.NightlyMeals, dt, iFilterByOrderId, iFilterByReservationsLineId);

                    for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        j = 0;
                        iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);

                        try
                        {
                            iSalesSegment = Convert.ToInt16(ds.Tables[0].Rows[i]["iSalesSegment"]);
                        }
                        catch
                        {
                            iSalesSegment = 0;
                        }
                        iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                        try
                        {
                            sORemark = ds.Tables[0].Rows[i]["sORemark"].ToString();
                            sOPrivateRemark = ds.Tables[0].Rows[i]["sOPrivateRemark"].ToString();
                        }
                        catch
                        {

                        }
                        iSubItemId = Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
                        iReservationsLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationsLineId"]);
                        iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
                        iResLineId = Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);
                        iBlockSort = Convert.ToInt16(ds.Tables[0].Rows[i]["iBlockSort"]);
                        if (_eGroupBy == eDinningRoomGroupBy_t.ByRes)
                        {
                            iClientId = Convert.ToInt32(ds.Tables[0].Rows[i]["iO_ClientId"]);
                            sClientName = ds.Tables[0].Rows[i]["sOrderClientName"].ToString();
                        }
                        else
                        {
                            iClientId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClientId"]);
                            sClientName = ds.Tables[0].Rows[i]["sClientName"].ToString();
                        }
                        if (!dicClients.ContainsKey(iClientId))
                        {
                            oClient.iClientId = Convert.ToInt32(iClientId);
                            dicClients.Add(iClientId, oClient.sFullName);
                        }
                        sClientName = dicClients[iClientId];

                        try
                        {
                            iBoardBase = Convert.ToInt32(ds.Tables[0].Rows[i]["iBoardBase"]);
                        }
                        catch
                        {

                        }
                        iMeals = Convert.ToInt32(ds.Tables[0].Rows[i]["iMeals"]);

                        //Get overrite persons values from prices
                        dt_End = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"]);
                        dtEnd = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtEnd"]);
                        iAdults = Convert.ToInt16(ds.Tables[0].Rows[i]["iAdults"]);
                        iChilds = Convert.ToInt16(ds.Tables[0].Rows[i]["iChilds"]);
                        iInfants = Convert.ToInt16(ds.Tables[0].Rows[i]["iInfants"]);

                        // Night index of dt within the stay: dt minus the reservation start read
                        // into dt_End, in whole days, less one. Example: a stay starting two days
                        // before dt gives 2 - 1 = 1.
                        ts = dt - dt_End;
                        int iNightIndex = ts.Days - 1;
                        // The per-night price view is fetched for each row, using the row's own
                        // iItemId and reservation line id.
                        DataView dv = _DBInterface.dvResNightPrice(iItemId, iReservationsLineId);
                        dv.RowFilter = "iNightIndex = " + iNightIndex;
                        // When a price row exists for that night, its adult, child and infant
                        // counts replace the row's counts. A failed read keeps whichever of the
                        // three counts was already assigned.
                        if (dv.Count > 0)
                        {
                            try
                            {
                                iAdults = Convert.ToInt16(dv[0]["iAdults"]);
                                iChilds = Convert.ToInt16(dv[0]["iChilds"]);
                                iInfants = Convert.ToInt16(dv[0]["iInfants"]);
                            }
                            catch
                            {
                            }
                        }

                        // Unlike the previous-night stage, a line is created for every row here,
                        // even when iMeals is 0 or negative and no meal is booked.
                        if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
                        {
                            Line = GetLine(iFirstNight, iSubItemId, iOrderId, iResLineId);
                        }
                        else
                        {
                            Line = GetLine(iFirstNight, iOrderId);
                        }
                        //if not exists I need to create it
                        if (Line == null)
                        {
                            Line = new CDinningRoomRpt2_Line();
                            Line.aaMeals = new List<CRoomMeal>();
                            for (k = 0; k < _MealsTyps.lstMealsHeader.Count; k++)
                            {
                                Line.aaMeals.Add(new CRoomMeal());
                            }
                            Line.iSalesSegment = iSalesSegment;
                            Line.iOrderId = iOrderId;
                            Line.iSubItemId = iSubItemId;
                            Line.iResLineId = iResLineId;
                            Line.iRoomId = iRoomId;
                            Line.iBlockSort = iBlockSort;
                            Line.sClientName = sClientName;
                            Line.sORemark = sORemark;
                            Line.sOPrivateRemark = sOPrivateRemark;
                            if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
                            {
                                SetSubItemName(ref Line);
                            }

                            DateNode.lstValues.Add(Line);
                        }

                        // Only positive iMeals values carry meal flags.
                        if (iMeals > 0)
                        {
                            //we save only tables for whome exists at least 1 adult
                            if (iAdults > 0 || iChilds > 0)
                            {
                                //we save all meals that are on the reservation
                                if (MealCodes == null)
                                {
                                    // Meal codes are loaded at the first row that needs them and
                                    // reused by the current-night stage of the same Fill.
                                    MealCodes = new CMealsCodes(_DBInterface);
                                    MealCodes.Fill(_iItemId);
                                }
                                // Walks the powers of two up to iMeals. Bits 2, 4 and 8 map to
                                // meal types 1, 2 and 3 with extra id 0; any other set bit, bit 1
                                // included, maps to type 4 with an extra id from MealCodes for
                                // position j. Example: iMeals 22 (16 + 4 + 2) books type 1, type
                                // 2, and type 4 with the extra id for position 4.
                                for (l = 1; iMeals > 0 && l <= iMeals; l *= 2)
                                {
                                    if ((l & iMeals) > 0)
                                    {
                                        switch (l)
                                        {
                                            case 2:
                                                iMealType = 1;
                                                iExtraId = 0;
                                                break;
                                            case 4:
                                                iMealType = 2;
                                                iExtraId = 0;
                                                break;
                                            case 8:
                                                iMealType = 3;
                                                iExtraId = 0;
                                                break;
                                            default:
                                                iMealType = 4;
                                                j = 1;
                                                // j ends at the smallest value from 1 up with 2^j
                                                // not below l: l = 16 stops at j = 4, l = 32 at j =
                                                // 5, and l = 1 never enters the loop and keeps j =
                                                // 1.
                                                while (Math.Pow(2, j) < l)
                                                {
                                                    j++;
                                                }
                                                // MealCodes receives the item id and the bit
                                                // position; the returned extra id then selects the
                                                // column together with meal type 4.
                                                iExtraId = MealCodes.iExtraId(_iItemId, j);
                                                break;
                                        }

                                        // The nightly stage adds to served and in-price counts
                                        // alike and records no lstLines detail, even for the
                                        // Restaurant caller.
                                        iMealIndex = _MealsTyps.GetMealTypeIndex(iMealType, iExtraId);
                                        if (iMealIndex > -1)
                                        {
                                            Meal = Line.aaMeals[iMealIndex];
                                            Meal.iAdults += iAdults;
                                            Meal.iChilds += iChilds;
                                            Meal.iInfants += iInfants;
                                            Meal.iAdults_IncludeInPrice += iAdults;
                                            Meal.iChilds_IncludeInPrice += iChilds;
                                            Meal.iInfants_IncludeInPrice += iInfants;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion
                #region Orders
                // Current-night stage. This loop runs even when bFilterOrders is set, because the
                // last two remark queries inside it depend only on the reservation line filter.
                for (dt = _dtStart; dt < (_eGroupBy == eDinningRoomGroupBy_t.ByRoom ? _dtEnd.AddDays(1) : _dtEnd); dt = dt.AddDays(1))
                {
                    ts = dt - _dtStart;
                    iFirstNight = ts.Days;

                    DateNode = (CDinningRoomRpt_DateNode)aDates.GetValue(iFirstNight);

                    //now we check for meals to be added or subtracted from the orders that had modifications
                    if (!bFilterOrders)
                    {
                        // Same ReservationsMeals query as the first stage, but for night dt
                        // itself, so the meals booked here are the ones that belong to the same
                        // day as the night.
                        ds = _DBInterface.dsMealsRpt_Step(_iItemId, EZCommon.eMealsRpt_Fill_t.ReservationsMeals, dt, iFilterByOrderId, iFilterByReservationsLineId);
                    }
                    else
                    {
                        ds = null;
                    }

                    for (i = 0; ds != null && i < ds.Tables[0].Rows.Count; i++)
                    {
                        int iNightIndex;
                        DataView dv;
                        // Reset for each row, as in the first stage, so a failed board read means
                        // no board meals.
                        iBoardBase = 0;
                        iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
                        try
                        {
                            iSalesSegment = Convert.ToInt16(ds.Tables[0].Rows[i]["iSalesSegment"]);
                        }
                        catch
                        {
                            iSalesSegment = 0;
                        }
                        iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                        try
                        {
                            sORemark = ds.Tables[0].Rows[i]["sORemark"].ToString();
                            sOPrivateRemark = ds.Tables[0].Rows[i]["sOPrivateRemark"].ToString();
                        }
                        catch
                        {
                        }
                        iSubItemId = Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
                        iReservationsLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationsLineId"]);
                        iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
                        iResLineId = Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);
                        iBlockSort = Convert.ToInt16(ds.Tables[0].Rows[i]["iBlockSort"]);
                        if (_eGroupBy == eDinningRoomGroupBy_t.ByRes)
                        {
                            iClientId = Convert.ToInt32(ds.Tables[0].Rows[i]["iO_ClientId"]);
                            sClientName = ds.Tables[0].Rows[i]["sOrderClientName"].ToString();
                        }
                        else
                        {
                            iClientId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClientId"]);
                            sClientName = ds.Tables[0].Rows[i]["sClientName"].ToString();
                        }
                        if (!dicClients.ContainsKey(iClientId))
                        {
                            oClient.iClientId = Convert.ToInt32(iClientId);
                            dicClients.Add(iClientId, oClient.sFullName);
                        }
                        sClientName = dicClients[iClientId];

                        try
                        {
                            iBoardBase = Convert.ToInt32(ds.Tables[0].Rows[i]["iBoardBase"]);
                        }
                        catch
                        {

                        }

                        iMeals = Convert.ToInt32(ds.Tables[0].Rows[i]["iMeals"]);
                        dt_End = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"]);
                        dtEnd = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtEnd"]);
                        // The row's counts are also kept in the CountInPrice variables so that
                        // each meal bit below can start again from the row's own numbers after a
                        // per-night override changed them for an earlier bit.
                        iAdults = iAdultsCountInPrice = Convert.ToInt16(ds.Tables[0].Rows[i]["iAdults"]);
                        iChilds = iChildsCountInPrice = Convert.ToInt16(ds.Tables[0].Rows[i]["iChilds"]);
                        iInfants = iInfantsCountInPrice = Convert.ToInt16(ds.Tables[0].Rows[i]["iInfants"]);
                        // Same line key as in the earlier stages, so counts from all stages for
                        // one key add up on one line.
                        if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
                        {
                            Line = GetLine(iFirstNight, iSubItemId, iOrderId, iResLineId);
                        }
                        else
                        {
                            Line = GetLine(iFirstNight, iOrderId);
                        }
                        //if not exists I need to create it
                        if (Line == null)
                        {
                            Line = new CDinningRoomRpt2_Line();
                            Line.aaMeals = new List<CRoomMeal>();
                            for (k = 0; k < _MealsTyps.lstMealsHeader.Count; k++)
                            {
                                Line.aaMeals.Add(new CRoomMeal());
                            }
                            Line.iSalesSegment = iSalesSegment;
                            Line.iOrderId = iOrderId;
                            Line.iSubItemId = iSubItemId;
                            Line.iResLineId = iResLineId;
                            Line.iRoomId = iRoomId;
                            Line.iBlockSort = iBlockSort;
                            Line.sClientName = sClientName;
                            Line.sORemark = sORemark;
                            Line.sOPrivateRemark = sOPrivateRemark;
                            if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
                            {
                                SetSubItemName(ref Line);
                            }
                            DateNode.lstValues.Add(Line);
                        }

                        //if it is not 1 (No Meal)
                        if (iBoardBase > 1 || iMeals > 0)
                        {

                            // iMeals equal to -1 again selects board meals. Any other value is
                            // read as meal flags, including 0 when only iBoardBase passed the test
                            // above, which then books nothing.
                            if (iMeals == -1)
                            {
                                // Board bases below 20 are tested here for bit 8 only, booked on
                                // dt as meal type 3; bits 2 and 4 of the same reservation are
                                // booked by the previous-night stage on the next date. Ids from 20
                                // up are looked up as special boards.
                                if (iBoardBase < 20)
                                {
                                    //earlybird 
                                    if ((iBoardBase & 8) > 0)
                                    {
                                        if (iAdults > 0 || iChilds > 0)
                                        {
                                            iMealIndex = _MealsTyps.GetMealTypeIndex(3, 0);
                                            if (iMealIndex > -1)
                                            {
                                                Meal = Line.aaMeals[iMealIndex];
                                                Meal.iAdults += iAdults;
                                                Meal.iChilds += iChilds;
                                                Meal.iInfants += iInfants;
                                                Meal.iAdults_IncludeInPrice += iAdults;
                                                Meal.iChilds_IncludeInPrice += iChilds;
                                                Meal.iInfants_IncludeInPrice += iInfants;
                                                // A failure while recording lstLines detail here is
                                                // swallowed after the counts were added, so totals
                                                // stay correct even when the detail entry is
                                                // missing.
                                                try
                                                {
                                                    if (bKitchenRemarksRpt)
                                                    {
                                                        CRoomMealLines RoomMeals = new CRoomMealLines();
                                                        RoomMeals.iAdults = iAdults;
                                                        RoomMeals.iChilds = iChilds;
                                                        RoomMeals.iReservationsLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationsLineId"]);
                                                        if (Meal.lstLines == null)
                                                        {
                                                            Meal.lstLines = new ArrayList();
                                                        }
                                                        Meal.lstLines.Add(RoomMeals);

                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    //special board
                                    try
                                    {
                                        Board = specialBoards.GetBoard(Convert.ToInt16(iBoardBase));
                                        if (Board != null && Board.aMeals.Count > 0)
                                        {
                                            for (j = 0; j < Board.aMeals.Count; j++)
                                            {
                                                CMealParams MealParams = (CMealParams)Board.aMeals[j];

                                                // Only Today-flagged meals of a special board are
                                                // booked here; the Tomorrow-flagged ones were booked
                                                // on the following date by the previous-night stage.
                                                if (MealParams.iMealFlag == Convert.ToInt16(BCSpecialBoards.eMealFlag_t.Today))
                                                {
                                                    iMealIndex = _MealsTyps.GetMealTypeIndex(MealParams.iExtraType, MealParams.iExtraId);
                                                    if (iMealIndex > -1)
                                                    {
                                                        Meal = Line.aaMeals[iMealIndex];
                                                        Meal.iAdults += iAdults;
                                                        Meal.iChilds += iChilds;
                                                        Meal.iInfants += iInfants;
                                                        Meal.iAdults_IncludeInPrice += iAdults;
                                                        Meal.iChilds_IncludeInPrice += iChilds;
                                                        Meal.iInfants_IncludeInPrice += iInfants;
                                                        if (bKitchenRemarksRpt)
                                                        {
                                                            CRoomMealLines RoomMeals = new CRoomMealLines();
                                                            RoomMeals.iAdults = iAdults;
                                                            RoomMeals.iChilds = iChilds;
                                                            try
                                                            {
                                                                RoomMeals.iReservationsLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationsLineId"]);
                                                            }
                                                            catch
                                                            {
                                                            }
                                                            if (Meal.lstLines == null)
                                                            {
                                                                Meal.lstLines = new ArrayList();
                                                            }
                                                            Meal.lstLines.Add(RoomMeals);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                            else
                            {
                                // Flag-based meals of the current night are booked only when the
                                // row has adults or children; MealCodes is loaded here if the
                                // nightly stage did not already do it.
                                if (iAdults > 0 || iChilds > 0)
                                {
                                    if (MealCodes == null)
                                    {
                                        MealCodes = new CMealsCodes(_DBInterface);
                                        MealCodes.Fill(_iItemId);
                                    }
                                    // Same bit walk and column mapping as in the nightly stage;
                                    // the only difference is the per-bit choice of person counts
                                    // that follows.
                                    for (l = 1; iMeals > 0 && l <= iMeals; l *= 2)
                                    {
                                        if ((l & iMeals) > 0)
                                        {
                                            switch (l)
                                            {
                                                case 2:
                                                    iMealType = 1;
                                                    iExtraId = 0;
                                                    break;
                                                case 4:
                                                    iMealType = 2;
                                                    iExtraId = 0;
                                                    break;
                                                case 8:
                                                    iMealType = 3;
                                                    iExtraId = 0;
                                                    break;
                                                default:
                                                    iMealType = 4;
                                                    j = 1;
                                                    while (Math.Pow(2, j) < l)
                                                    {
                                                        j++;
                                                    }
                                                    iExtraId = MealCodes.iExtraId(_iItemId, j);
                                                    break;
                                            }

                                            // Each bit first restores the row's own counts. Bit 2
                                            // then takes the per-night price counts when a price
                                            // row exists for this night; bit 4 takes them only
                                            // when that price row's iBoardBase is 15; other bits
                                            // keep the row's counts. Example: a row of 2 adults
                                            // with a price row of 3 adults and board 15, and bits
                                            // 2, 4 and 8 set, books 3, 3 and 2 adults.
                                            switch (l)
                                            {
                                                //if we have half dinner we need to subtract dinner
                                                case 2:
                                                    iAdults = iAdultsCountInPrice;
                                                    iChilds = iChildsCountInPrice;
                                                    iInfants = iInfantsCountInPrice;
                                                    ts = dt - dt_End;
                                                    // Same night index formula as the nightly stage:
                                                    // days from the reservation start to dt, less one.
                                                    iNightIndex = ts.Days - 1;
                                                    dv = _DBInterface.dvResNightPrice(iItemId, iReservationsLineId);
                                                    dv.RowFilter = "iNightIndex = " + iNightIndex;
                                                    if (dv.Count > 0)
                                                    {
                                                        try
                                                        {
                                                            iAdults = Convert.ToInt16(dv[0]["iAdults"]);
                                                            iChilds = Convert.ToInt16(dv[0]["iChilds"]);
                                                            iInfants = Convert.ToInt16(dv[0]["iInfants"]);
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                    break;
                                                case 4:
                                                    iAdults = iAdultsCountInPrice;
                                                    iChilds = iChildsCountInPrice;
                                                    iInfants = iInfantsCountInPrice;
                                                    ts = dt - dt_End;
                                                    iNightIndex = ts.Days - 1;
                                                    dv = _DBInterface.dvResNightPrice(iItemId, iReservationsLineId);
                                                    dv.RowFilter = "iNightIndex = " + iNightIndex;
                                                    if (dv.Count > 0)
                                                    {
                                                        // The counts are taken from the price row only when
                                                        // its board base is 15; with any other board the
                                                        // row's own counts from the reset above stay.
                                                        if (Convert.ToInt16(dv[0]["iBoardBase"]) == 15)
                                                        {
                                                            try
                                                            {
                                                                iAdults = Convert.ToInt16(dv[0]["iAdults"]);
                                                                iChilds = Convert.ToInt16(dv[0]["iChilds"]);
                                                                iInfants = Convert.ToInt16(dv[0]["iInfants"]);
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                    }
                                                    break;
                                                default:
                                                    iAdults = iAdultsCountInPrice;
                                                    iChilds = iChildsCountInPrice;
                                                    iInfants = iInfantsCountInPrice;
                                                    break;
                                            }

                                            // Unlike the board paths of the first stage, a failure
                                            // while recording lstLines detail here is caught per
                                            // meal, after the counts were already added.
                                            iMealIndex = _MealsTyps.GetMealTypeIndex(iMealType, iExtraId);
                                            if (iMealIndex > -1)
                                            {
                                                Meal = Line.aaMeals[iMealIndex];
                                                Meal.iAdults += iAdults;
                                                Meal.iChilds += iChilds;
                                                Meal.iInfants += iInfants;
                                                Meal.iAdults_IncludeInPrice += iAdults;
                                                Meal.iChilds_IncludeInPrice += iChilds;
                                                Meal.iInfants_IncludeInPrice += iInfants;
                                                if (bKitchenRemarksRpt)
                                                {
                                                    try
                                                    {
                                                        CRoomMealLines RoomMeals = new CRoomMealLines();
                                                        RoomMeals.iAdults = iAdults;
                                                        RoomMeals.iChilds = iChilds;
                                                        RoomMeals.iReservationsLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationsLineId"]);
                                                        if (Meal.lstLines == null)
                                                        {
                                                            Meal.lstLines = new ArrayList();
                                                        }
                                                        Meal.lstLines.Add(RoomMeals);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // First kitchen-remark query, skipped when bFilterOrders is set. The boolean
                    // passed to the query is true only in ByRoom, and the caller name is passed on
                    // unchanged.
                    if (!bFilterOrders)
                    {
                        ds = _DBInterface.dsKitchenRpt_Step(_iItemId, EZCommon.eMealsRpt_Fill_t.FilterKitchenRemarksOnly, dt,
                            _eGroupBy == eDinningRoomGroupBy_t.ByRoom, iFilterByOrderId, iFilterByReservationsLineId, sCaller);
                    }
                    else
                    {
                        ds = null;
                    }
                    for (i = 0; ds != null && i < ds.Tables[0].Rows.Count; i++)
                    {
                        //kitchen remarks
                        try
                        {
                            // Remark rows carry their own meal type in iExtraType, an extra id and
                            // person counts; they add to served counts and meal remarks but never
                            // to the _IncludeInPrice counts.
                            iSalesSegment = Convert.ToInt16(ds.Tables[0].Rows[i]["iSalesSegment"]);
                        }
                        catch
                        {
                            iSalesSegment = 0;
                        }
                        iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                        try
                        {
                            sORemark = ds.Tables[0].Rows[i]["sORemark"].ToString();
                            sOPrivateRemark = ds.Tables[0].Rows[i]["sOPrivateRemark"].ToString();
                        }
                        catch
                        {
                        }
                        iSubItemId = Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
                        iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
                        iResLineId = Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);
                        // The adds line id is read for each row and stored only in the lstLines
                        // detail entries for the Restaurant caller.
                        iAddsLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iAddsLineId"]);
                        iMealType = Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraType"]);
                        iExtraId = Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraId"]);
                        iAdults = Convert.ToInt16(ds.Tables[0].Rows[i]["iAdults"]);
                        iChilds = Convert.ToInt16(ds.Tables[0].Rows[i]["iChilds"]);
                        iInfants = Convert.ToInt16(ds.Tables[0].Rows[i]["iInfants"]);
                        iClientId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClientId"]);
                        if (!dicClients.ContainsKey(iClientId))
                        {
                            oClient.iClientId = Convert.ToInt32(iClientId);
                            dicClients.Add(iClientId, oClient.sFullName);
                        }
                        sClientName = dicClients[iClientId];
                        // The remark text of the row, appended below to the meal's sRemark when
                        // the row has adults or children.
                        sRemark = ds.Tables[0].Rows[i]["sRemark"].ToString();
                        bool bFound = false, bOk = false;
                        // In ByRoom a dinner remark (meal type 1) is booked on the next date's
                        // node, where GetXml's ByRoom section reads the dinner column; when dt is
                        // the last node it is not booked. Other meals, and all meals in other
                        // groupings, stay on dt.
                        if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom)
                        {
                            if (iMealType == 1)//dinner
                            {
                                bFound = iFirstNight + 1 < aDates.Length;
                                if (bFound)
                                {
                                    bOk = true;
                                    // DateNodePlus keeps the next date's node for the creation
                                    // step below; bOk records that the line belongs there and not
                                    // on dt.
                                    DateNodePlus = (CDinningRoomRpt_DateNode)aDates.GetValue(iFirstNight + 1);
                                    Line = GetLine(iFirstNight + 1, iSubItemId, iOrderId, iResLineId);
                                }
                            }
                            else
                            {
                                bFound = iFirstNight < aDates.Length;
                                if (bFound)
                                {
                                    Line = GetLine(iFirstNight, iSubItemId, iOrderId, iResLineId);
                                }
                            }
                        }
                        else
                        {
                            // Other groupings first look for a line with the same order and
                            // reservation line, then for any line of the order, so a remark joins
                            // the order's existing line when no line of its reservation line
                            // exists.
                            bFound = iFirstNight < aDates.Length;
                            if (bFound)
                            {
                                Line = GetLine(iFirstNight, iOrderId, iResLineId);
                                if (Line == null)
                                {
                                    Line = GetLine(iFirstNight, iOrderId);
                                }
                            }
                        }
                        if (bFound)
                        {

                            //if not exists I need to create it
                            if (Line == null)
                            {
                                // A line created here carries no iBlockSort, unlike lines created
                                // from reservation rows in the earlier stages.
                                Line = new CDinningRoomRpt2_Line();
                                Line.aaMeals = new List<CRoomMeal>();
                                for (k = 0; k < _MealsTyps.lstMealsHeader.Count; k++)
                                {
                                    Line.aaMeals.Add(new CRoomMeal());
                                }
                                Line.iSalesSegment = iSalesSegment;
                                Line.iOrderId = iOrderId;
                                Line.iSubItemId = iSubItemId;
                                Line.iResLineId = iResLineId;
                                Line.iRoomId = iRoomId;
                                Line.sClientName = sClientName;
                                Line.sORemark = sORemark;
                                Line.sOPrivateRemark = sOPrivateRemark;
                                if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
                                {
                                    SetSubItemName(ref Line);
                                }
                                // When a dinner remark creates its line on the next date, a line
                                // with the same key is also made on dt if none exists, so the room
                                // still has a row on dt, where the other meal columns of the same
                                // room are read.
                                if (bOk)
                                {
                                    DateNodePlus.lstValues.Add(Line);
                                    CDinningRoomRpt2_Line Line_Today = GetLine(iFirstNight, iSubItemId, iOrderId, iResLineId);
                                    if (Line_Today == null)
                                    {
                                        Line_Today = new CDinningRoomRpt2_Line();
                                        Line_Today.aaMeals = new List<CRoomMeal>();
                                        for (k = 0; k < _MealsTyps.lstMealsHeader.Count; k++)
                                        {
                                            Line_Today.aaMeals.Add(new CRoomMeal());
                                        }
                                        Line_Today.iSalesSegment = iSalesSegment;
                                        Line_Today.iOrderId = iOrderId;
                                        Line_Today.iSubItemId = iSubItemId;
                                        Line_Today.iResLineId = iResLineId;
                                        Line_Today.iRoomId = iRoomId;
                                        Line_Today.sClientName = sClientName;
                                        Line_Today.sORemark = sORemark;
                                        Line_Today.sOPrivateRemark = sOPrivateRemark;
                                        DateNode.lstValues.Add(Line_Today);
                                    }
                                }
                                else
                                {
                                    DateNode.lstValues.Add(Line);
                                }
                            }
                            // Remark text is joined with " * " between entries: an existing "A"
                            // plus "B" becomes "A * B". A row with neither adults nor children
                            // still creates its line above but leaves meal counts and remark
                            // untouched.
                            if (iAdults > 0 || iChilds > 0)
                            {
                                iMealIndex = _MealsTyps.GetMealTypeIndex(iMealType, iExtraId);
                                if (iMealIndex > -1)
                                {
                                    Meal = Line.aaMeals[iMealIndex];
                                    Meal.iAdults += iAdults;
                                    Meal.iChilds += iChilds;
                                    Meal.iInfants += iInfants;
                                    Meal.sRemark = Meal.sRemark + (Meal.sRemark.Length > 0 ? " * " : "") + sRemark;
                                    if (bKitchenRemarksRpt)
                                    {
                                        // The Restaurant detail for remark rows holds the extra id
                                        // and the adds line id instead of a reservation line id.
                                        CRoomMealLines RoomMeals = new CRoomMealLines();
                                        RoomMeals.iExtraId = iExtraId;
                                        RoomMeals.iAdults = iAdults;
                                        RoomMeals.iChilds = iChilds;
                                        RoomMeals.iAddsLineId = iAddsLineId;
                                        if (Meal.lstLines == null)
                                        {
                                            Meal.lstLines = new ArrayList();
                                        }
                                        Meal.lstLines.Add(RoomMeals);
                                    }
                                }
                            }
                        }
                    }
                    // Second remark query; it is handled like the first except that the query kind
                    // differs and groupings other than ByRoom match a line on order alone.
                    if (!bFilterOrders)
                    {
                        ds = _DBInterface.dsKitchenRpt_Step(_iItemId, EZCommon.eMealsRpt_Fill_t.FilterKitchenRemarksOnly_ByOrder, dt,
                            _eGroupBy == eDinningRoomGroupBy_t.ByRoom, iFilterByOrderId, iFilterByReservationsLineId, sCaller);
                    }
                    else
                    {
                        ds = null;
                    }
                    for (i = 0; ds != null && i < ds.Tables[0].Rows.Count; i++)
                    {
                        //kitchen remarks
                        try
                        {
                            iSalesSegment = Convert.ToInt16(ds.Tables[0].Rows[i]["iSalesSegment"]);
                        }
                        catch
                        {
                            iSalesSegment = 0;
                        }
                        iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                        try
                        {
                            sORemark = ds.Tables[0].Rows[i]["sORemark"].ToString();
                            sOPrivateRemark = ds.Tables[0].Rows[i]["sOPrivateRemark"].ToString();
                        }
                        catch
                        {
                        }
                        iSubItemId = Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
                        iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
                        iResLineId = Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);
                        iAddsLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iAddsLineId"]);
                        iMealType = Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraType"]);
                        iExtraId = Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraId"]);
                        iAdults = Convert.ToInt16(ds.Tables[0].Rows[i]["iAdults"]);
                        iChilds = Convert.ToInt16(ds.Tables[0].Rows[i]["iChilds"]);
                        iInfants = Convert.ToInt16(ds.Tables[0].Rows[i]["iInfants"]);
                        iClientId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClientId"]);
                        if (!dicClients.ContainsKey(iClientId))
                        {
                            oClient.iClientId = Convert.ToInt32(iClientId);
                            dicClients.Add(iClientId, oClient.sFullName);
                        }
                        sClientName = dicClients[iClientId];
                        sRemark = ds.Tables[0].Rows[i]["sRemark"].ToString();
                        bool bFound = false, bOk = false;
                        if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom)
                        {
                            if (iMealType == 1)//dinner
                            {
                                // Same next-date rule as the first remark query: ByRoom dinners go
                                // to the following node, and are not booked when dt is the last
                                // node.
                                bFound = iFirstNight + 1 < aDates.Length;
                                if (bFound)
                                {
                                    bOk = true;
                                    DateNodePlus = (CDinningRoomRpt_DateNode)aDates.GetValue(iFirstNight + 1);
                                    Line = GetLine(iFirstNight + 1, iSubItemId, iOrderId, iResLineId);
                                }
                            }
                            else
                            {
                                bFound = iFirstNight < aDates.Length;
                                if (bFound)
                                {
                                    Line = GetLine(iFirstNight, iSubItemId, iOrderId, iResLineId);
                                }
                            }
                        }
                        else
                        {
                            bFound = iFirstNight < aDates.Length;
                            if (bFound)
                            {
                                Line = GetLine(iFirstNight, iOrderId);
                            }
                        }
                        if (bFound)
                        {
                            //if not exists I need to create it
                            if (Line == null)
                            {
                                Line = new CDinningRoomRpt2_Line();
                                Line.aaMeals = new List<CRoomMeal>();
                                for (k = 0; k < _MealsTyps.lstMealsHeader.Count; k++)
                                {
                                    Line.aaMeals.Add(new CRoomMeal());
                                }
                                Line.iSalesSegment = iSalesSegment;
                                Line.iOrderId = iOrderId;
                                Line.iSubItemId = iSubItemId;
                                Line.iResLineId = iResLineId;
                                Line.iRoomId = iRoomId;
                                Line.sClientName = sClientName;
                                Line.sORemark = sORemark;
                                Line.sOPrivateRemark = sOPrivateRemark;
                                if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
                                {
                                    SetSubItemName(ref Line);
                                }
                                // Same creation rule as the first remark query: a next-date dinner
                                // line is added to DateNodePlus, and dt gets a line with the same
                                // key when it has none.
                                if (bOk)
                                {
                                    DateNodePlus.lstValues.Add(Line);
                                    CDinningRoomRpt2_Line Line_Today = GetLine(iFirstNight, iSubItemId, iOrderId, iResLineId);
                                    if (Line_Today == null)
                                    {
                                        Line_Today = new CDinningRoomRpt2_Line();
                                        Line_Today.aaMeals = new List<CRoomMeal>();
                                        for (k = 0; k < _MealsTyps.lstMealsHeader.Count; k++)
                                        {
                                            Line_Today.aaMeals.Add(new CRoomMeal());
                                        }
                                        Line_Today.iSalesSegment = iSalesSegment;
                                        Line_Today.iOrderId = iOrderId;
                                        Line_Today.iSubItemId = iSubItemId;
                                        Line_Today.iResLineId = iResLineId;
                                        Line_Today.iRoomId = iRoomId;
                                        Line_Today.sClientName = sClientName;
                                        Line_Today.sORemark = sORemark;
                                        Line_Today.sOPrivateRemark = sOPrivateRemark;
                                        DateNode.lstValues.Add(Line_Today);
                                    }
                                }
                                else
                                {
                                    DateNode.lstValues.Add(Line);
                                }
                            }
                            if (iAdults > 0 || iChilds > 0)
                            {
                                iMealIndex = _MealsTyps.GetMealTypeIndex(iMealType, iExtraId);
                                if (iMealIndex > -1)
                                {
                                    Meal = Line.aaMeals[iMealIndex];
                                    Meal.iAdults += iAdults;
                                    Meal.iChilds += iChilds;
                                    Meal.iInfants += iInfants;
                                    Meal.sRemark = Meal.sRemark + (Meal.sRemark.Length > 0 ? " * " : "") + sRemark;
                                    if (bKitchenRemarksRpt)
                                    {
                                        CRoomMealLines RoomMeals = new CRoomMealLines();
                                        RoomMeals.iExtraId = iExtraId;
                                        RoomMeals.iAdults = iAdults;
                                        RoomMeals.iChilds = iChilds;
                                        RoomMeals.iAddsLineId = iAddsLineId;
                                        if (Meal.lstLines == null)
                                        {
                                            Meal.lstLines = new ArrayList();
                                        }
                                        Meal.lstLines.Add(RoomMeals);
                                    }
                                }
                            }
                        }
                    }
                    // The last two remark queries run whenever no reservation line filter is
                    // given, even with bFilterOrders set, and their results are read without a
                    // null check.
                    if (iFilterByReservationsLineId == 0)
                    {
                        ds = _DBInterface.dsKitchenRpt_Step(_iItemId, EZCommon.eMealsRpt_Fill_t.FilterKitchenRemarksOnly2, dt,
                            _eGroupBy == eDinningRoomGroupBy_t.ByRoom, iFilterByOrderId, iFilterByReservationsLineId, sCaller);
                        for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            //kitchen remarks
                            try
                            {
                                iSalesSegment = Convert.ToInt16(ds.Tables[0].Rows[i]["iSalesSegment"]);
                            }
                            catch
                            {
                                iSalesSegment = 0;
                            }
                            iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                            try
                            {
                                sORemark = ds.Tables[0].Rows[i]["sORemark"].ToString();
                                sOPrivateRemark = ds.Tables[0].Rows[i]["sOPrivateRemark"].ToString();
                            }
                            catch
                            {
                            }
                            iSubItemId = Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
                            iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
                            iResLineId = Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);
                            iAddsLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iAddsLineId"]);
                            iMealType = Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraType"]);
                            iExtraId = Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraId"]);
                            iAdults = Convert.ToInt16(ds.Tables[0].Rows[i]["iAdults"]);
                            iChilds = Convert.ToInt16(ds.Tables[0].Rows[i]["iChilds"]);
                            iInfants = Convert.ToInt16(ds.Tables[0].Rows[i]["iInfants"]);
                            iClientId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClientId"]);
                            if (!dicClients.ContainsKey(iClientId))
                            {
                                oClient.iClientId = Convert.ToInt32(iClientId);
                                dicClients.Add(iClientId, oClient.sFullName);
                            }
                            sClientName = dicClients[iClientId];
                            sRemark = ds.Tables[0].Rows[i]["sRemark"].ToString();
                            // ByRoom dinners go to the next node and are skipped with continue
                            // when dt is the last node; every other grouping matches on order
                            // alone, ByRoomSingleMeal included.
                            if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom)
                            {
                                if (iMealType == 1)//dinner
                                {
                                    if (iFirstNight + 1 >= aDates.Length)
                                    {
                                        continue;
                                    }
                                    Line = GetLine(iFirstNight + 1, iSubItemId, iOrderId, iResLineId);
                                }
                                else
                                {
                                    Line = GetLine(iFirstNight, iSubItemId, iOrderId, iResLineId);
                                }
                            }
                            else
                            {
                                Line = GetLine(iFirstNight, iOrderId);
                            }

                            // In this query a line created for a next-date dinner is made only on
                            // that next node; unlike the first two remark queries, no matching
                            // line is ensured on dt.
                            if (Line == null)
                            {
                                Line = new CDinningRoomRpt2_Line();
                                Line.aaMeals = new List<CRoomMeal>();
                                for (k = 0; k < _MealsTyps.lstMealsHeader.Count; k++)
                                {
                                    Line.aaMeals.Add(new CRoomMeal());
                                }
                                Line.iSalesSegment = iSalesSegment;
                                Line.iOrderId = iOrderId;
                                Line.iSubItemId = iSubItemId;
                                Line.iResLineId = iResLineId;
                                Line.iRoomId = iRoomId;
                                Line.sClientName = sClientName;
                                Line.sORemark = sORemark;
                                Line.sOPrivateRemark = sOPrivateRemark;
                                if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
                                {
                                    SetSubItemName(ref Line);
                                }
                                sRemark = ds.Tables[0].Rows[i]["sRemark"].ToString();
                                if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom && iMealType == 1)//dinner
                                {
                                    DateNodePlus = (CDinningRoomRpt_DateNode)aDates.GetValue(iFirstNight + 1);
                                    DateNodePlus.lstValues.Add(Line);
                                    Line_Next = GetLine(iFirstNight + 1, iOrderId);
                                }
                                else
                                {
                                    DateNode.lstValues.Add(Line);
                                }
                            }
                            // Counts and remark are added the same way as in the earlier remark
                            // queries, to served counts only, with " * " between remarks.
                            if (iAdults > 0 || iChilds > 0)
                            {
                                iMealIndex = _MealsTyps.GetMealTypeIndex(iMealType, iExtraId);
                                if (iMealIndex > -1)
                                {
                                    if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom && iMealType == 1)
                                    {
                                        Meal = Line.aaMeals[iMealIndex];
                                    }
                                    else
                                    {
                                        Meal = Line.aaMeals[iMealIndex];
                                    }
                                    Meal.iAdults += iAdults;
                                    Meal.iChilds += iChilds;
                                    Meal.iInfants += iInfants;


                                    Meal.sRemark = Meal.sRemark + (Meal.sRemark.Length > 0 ? " * " : "") + sRemark;
                                    if (bKitchenRemarksRpt)
                                    {
                                        CRoomMealLines RoomMeals = new CRoomMealLines();
                                        RoomMeals.iExtraId = iExtraId;
                                        RoomMeals.iAdults = iAdults;
                                        RoomMeals.iChilds = iChilds;
                                        RoomMeals.iAddsLineId = iAddsLineId;
                                        if (Meal.lstLines == null)
                                        {
                                            Meal.lstLines = new ArrayList();
                                        }
                                        Meal.lstLines.Add(RoomMeals);
                                    }
                                }
                            }
                        }
                    }
                    if (iFilterByReservationsLineId == 0)
                    {
                        // Fourth remark query. For ByRoom dinners it makes sure dt has a line for
                        // the key, with room names resolved, before the meal is booked on the next
                        // node, whether or not the next-node line already existed.
                        ds = _DBInterface.dsKitchenRpt_Step(_iItemId, EZCommon.eMealsRpt_Fill_t.FilterKitchenRemarksOnly3, dt,
                            _eGroupBy == eDinningRoomGroupBy_t.ByRoom, iFilterByOrderId, iFilterByReservationsLineId, sCaller);
                        for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            //kitchen remarks
                            try
                            {
                                iSalesSegment = Convert.ToInt16(ds.Tables[0].Rows[i]["iSalesSegment"]);
                            }
                            catch
                            {
                                iSalesSegment = 0;
                            }
                            iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                            try
                            {
                                sORemark = ds.Tables[0].Rows[i]["sORemark"].ToString();
                                sOPrivateRemark = ds.Tables[0].Rows[i]["sOPrivateRemark"].ToString();
                            }
                            catch
                            {
                            }
                            iSubItemId = Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
                            iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
                            iResLineId = Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);
                            iAddsLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iAddsLineId"]);
                            iMealType = Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraType"]);
                            iExtraId = Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraId"]);
                            iAdults = Convert.ToInt16(ds.Tables[0].Rows[i]["iAdults"]);
                            iChilds = Convert.ToInt16(ds.Tables[0].Rows[i]["iChilds"]);
                            iInfants = Convert.ToInt16(ds.Tables[0].Rows[i]["iInfants"]);
                            iClientId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClientId"]);
                            if (!dicClients.ContainsKey(iClientId))
                            {
                                oClient.iClientId = Convert.ToInt32(iClientId);
                                dicClients.Add(iClientId, oClient.sFullName);
                            }
                            sClientName = dicClients[iClientId];
                            sRemark = ds.Tables[0].Rows[i]["sRemark"].ToString();
                            if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom)
                            {
                                if (iMealType == 1)//dinner
                                {
                                    // Dinners of the last node have no next node to go to and are
                                    // skipped.
                                    if (iFirstNight + 1 >= aDates.Length)
                                    {
                                        continue;
                                    }
                                    Line = GetLine(iFirstNight + 1, iSubItemId, iOrderId, iResLineId);
                                    // The dt line created here gets no order remarks and no meal
                                    // counts; it only gives the room a row on dt.
                                    CDinningRoomRpt2_Line Line_Today = GetLine(iFirstNight, iSubItemId, iOrderId, iResLineId);
                                    if (Line_Today == null)
                                    {
                                        Line_Today = new CDinningRoomRpt2_Line();
                                        Line_Today.aaMeals = new List<CRoomMeal>();
                                        for (k = 0; k < _MealsTyps.lstMealsHeader.Count; k++)
                                        {
                                            Line_Today.aaMeals.Add(new CRoomMeal());
                                        }
                                        Line_Today.iSalesSegment = iSalesSegment;
                                        Line_Today.iOrderId = iOrderId;
                                        Line_Today.iSubItemId = iSubItemId;
                                        Line_Today.iResLineId = iResLineId;
                                        Line_Today.iRoomId = iRoomId;
                                        Line_Today.sClientName = sClientName;
                                        if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom)
                                        {
                                            SetSubItemName(ref Line_Today);
                                        }
                                        DateNode.lstValues.Add(Line_Today);
                                    }
                                }
                                else
                                {
                                    Line = GetLine(iFirstNight, iSubItemId, iOrderId, iResLineId);
                                }
                            }
                            else
                            {
                                Line = GetLine(iFirstNight, iOrderId);
                            }

                            if (Line == null)
                            {
                                Line = new CDinningRoomRpt2_Line();
                                Line.aaMeals = new List<CRoomMeal>();
                                for (k = 0; k < _MealsTyps.lstMealsHeader.Count; k++)
                                {
                                    Line.aaMeals.Add(new CRoomMeal());
                                }
                                Line.iSalesSegment = iSalesSegment;
                                Line.iOrderId = iOrderId;
                                Line.iSubItemId = iSubItemId;
                                Line.iResLineId = iResLineId;
                                Line.iRoomId = iRoomId;
                                Line.sClientName = sClientName;
                                Line.sORemark = sORemark;
                                Line.sOPrivateRemark = sOPrivateRemark;
                                if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
                                {
                                    SetSubItemName(ref Line);
                                }
                                if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom && iMealType == 1)//dinner
                                {
                                    DateNodePlus = (CDinningRoomRpt_DateNode)aDates.GetValue(iFirstNight + 1);
                                    DateNodePlus.lstValues.Add(Line);
                                    Line_Next = GetLine(iFirstNight + 1, iOrderId);
                                }
                                else
                                {
                                    DateNode.lstValues.Add(Line);
                                }
                            }
                            if (iAdults > 0 || iChilds > 0)
                            {
                                // A failure while booking this row's meal is caught here, so the
                                // remaining rows of the query are still processed instead of
                                // ending the whole fill.
                                try
                                {
                                    iMealIndex = _MealsTyps.GetMealTypeIndex(iMealType, iExtraId);
                                    if (iMealIndex > -1)
                                    {
                                        if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom && iMealType == 1)
                                        {
                                            Meal = Line.aaMeals[iMealIndex];
                                        }
                                        else
                                        {
                                            Meal = Line.aaMeals[iMealIndex];
                                        }
                                        Meal.iAdults += iAdults;
                                        Meal.iChilds += iChilds;
                                        Meal.iInfants += iInfants;
                                        Meal.sRemark = Meal.sRemark + (Meal.sRemark.Length > 0 ? " * " : "") + sRemark;
                                        if (bKitchenRemarksRpt)
                                        {
                                            CRoomMealLines RoomMeals = new CRoomMealLines();
                                            RoomMeals.iExtraId = iExtraId;
                                            RoomMeals.iAdults = iAdults;
                                            RoomMeals.iChilds = iChilds;
                                            RoomMeals.iAddsLineId = iAddsLineId;
                                            if (Meal.lstLines == null)
                                            {
                                                Meal.lstLines = new ArrayList();
                                            }
                                            Meal.lstLines.Add(RoomMeals);
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
            }
        }
        ///////////////////////////////////////////////////
        private CDinningRoomRpt2_Line GetLine(int iDayIndex, int iOrderId)
        {
            // Linear scan of the day's lines, returning the first whose order id matches, or null
            // when none does. A day index outside aDates makes GetValue throw.
            CDinningRoomRpt2_Line Line = null, Temp;
            CDinningRoomRpt_DateNode DateNode;
            int i;
            DateNode = (CDinningRoomRpt_DateNode)aDates.GetValue(iDayIndex);
            for (i = 0; i < DateNode.lstValues.Count; i++)
            {
                Temp = DateNode.lstValues[i];
                if (Temp.iOrderId == iOrderId)
                {
                    Line = Temp;
                    return Line;
                }
            }
            return null;
        }
        ///////////////////////////////////////////////////
        private CDinningRoomRpt2_Line GetLine(int iDayIndex, int iOrderId, short iResLineId)
        {
            // Matches on order and reservation line together; the first remark query uses it in
            // groupings other than ByRoom before falling back to order alone.
            CDinningRoomRpt2_Line Line = null, Temp;
            CDinningRoomRpt_DateNode DateNode;
            int i;
            DateNode = (CDinningRoomRpt_DateNode)aDates.GetValue(iDayIndex);
            for (i = 0; i < DateNode.lstValues.Count; i++)
            {
                Temp = DateNode.lstValues[i];
                if (Temp.iOrderId == iOrderId && Temp.iResLineId == iResLineId)
                {
                    Line = Temp;
                    return Line;
                }
            }
            return null;
        }
        private CDinningRoomRpt2_Line GetLine(int iDayIndex, int iSubItemId, int iOrderId, short iResLineId)
        {
            // Key used by the by-room groupings. A line is added only after a lookup like this one
            // fails, so rows of one sub item, order and reservation line share a line within a
            // date.
            CDinningRoomRpt2_Line Line = null, Temp;
            CDinningRoomRpt_DateNode DateNode;
            int i;
            DateNode = (CDinningRoomRpt_DateNode)aDates.GetValue(iDayIndex);
            for (i = 0; i < DateNode.lstValues.Count; i++)
            {
                Temp = DateNode.lstValues[i];
                if (Temp.iSubItemId == iSubItemId && Temp.iOrderId == iOrderId && Temp.iResLineId == iResLineId)
                {
                    Line = Temp;
                    return Line;
                }
            }
            return null;
        }
        ///////////////////////////////////////////////////
        public CDinningRoomRpt2_Line GetDinningRoomRpt_ByOrder_Line(int iLine)
        {
            // Returns line iLine of the first day node, or null when the index is out of range.
            // aDates is read outside the try, so Init must have run; only the first date is
            // consulted, whatever the range.
            int iDayIndex = 0;
            CDinningRoomRpt_DateNode DateNode;
            DateNode = (CDinningRoomRpt_DateNode)aDates.GetValue(iDayIndex);
            try
            {
                return DateNode.lstValues[iLine];
            }
            catch
            {
                return null;
            }
        }
        ///////////////////////////////////////////////////
        public EZCommon.CMealsRpt Fill_CMealsRpt()
        {
            // Copies aDates into a CMealsRpt: one day per date from _dtStart up to but not
            // including _dtEnd, one room per line that has at least one counted meal, and one meal
            // entry per such column. Any exception stops the copy, and the partly built Head is
            // returned.
            EZCommon.CMealsRpt Head = new EZCommon.CMealsRpt();

            EZCommon.CMealsRpt_Day Day;
            EZCommon.CMealsRpt_Room Room;
            EZCommon.CMealRpt_Meal Meal;

            CRoomMeal Meal_;
            CDinningRoomRpt2_Line Line;
            CDinningRoomRpt_DateNode DateNode;
            CDinningRoomRpt_DateNode DateNodeNext;
            int j, k;
            int iMealIndex = 0;
            int iRowsCount, iCol;

            string sRemark;

            Dictionary<int, CKitchenRemark> oKitchenRemarks = new Dictionary<int, CKitchenRemark>();

            try
            {
                //load the days if we need them
                DateTime dtDate;
                // Date i pairs node i with node i + 1 when that node exists; the dinner column is
                // read from node i + 1 and every other column from node i.
                for (dtDate = _dtStart; dtDate < _dtEnd; dtDate = dtDate.AddDays(1))
                {
                    //load values - all we need
                    DateNode = (CDinningRoomRpt_DateNode)aDates.GetValue(iMealIndex++);
                    DateNodeNext = null;
                    if (iMealIndex < aDates.Length)
                    {
                        DateNodeNext = (CDinningRoomRpt_DateNode)aDates.GetValue(iMealIndex);
                    }


                    Day = new EZCommon.CMealsRpt_Day(DateNode.dtDate);
                    Head.lstDays.Add(Day);


                    // When a date has no lines, the next node's lines are listed instead. With no
                    // next node, reading its Count throws and ends the copy.
                    iRowsCount = DateNode.lstValues.Count;
                    if (iRowsCount == 0)
                    {
                        iRowsCount = DateNodeNext.lstValues.Count;
                    }

                    //load the data for a line
                    for (j = 0; j < iRowsCount; j++)
                    {
                        //fist lets load the room meals structure for his day
                        Line = null;
                        if (DateNode.lstValues.Count > 0)
                        {
                            Line = DateNode.lstValues[j];
                        }
                        else
                        {
                            Line = DateNodeNext.lstValues[j];
                        }

                        // Room copies the line's identity and order remarks; the client id is left
                        // at 0 and only the client name is carried over.
                        Room = new EZCommon.CMealsRpt_Room();
                        Room.iSubItemId = Line.iSubItemId;
                        Room.sSubItemName = Line.sSubItemName;
                        Room.iRoomId = Line.iRoomId;
                        Room.sRoomName = Line.sRoomName;
                        Room.iOrderId = Line.iOrderId;
                        Room.iClientId = 0;
                        Room.sClientName = Line.sClientName;
                        Room.sORemark = Line.sORemark;
                        Room.sOPrivateRemark = Line.sOPrivateRemark;
                        //prepare the kitchen remarks

                        if (!oKitchenRemarks.ContainsKey(Line.iOrderId))
                        {
                            sRemark = GetKitchenRemark(_iItemId, Line.iOrderId);
                            oKitchenRemarks.Add(Line.iOrderId, string.IsNullOrEmpty(sRemark) ? null : new CKitchenRemark(DateNode.dtDate, Line.iOrderId, Line.iOrderId, Line.sClientName, sRemark));
                        }
                        try
                        {
                            sRemark = oKitchenRemarks[Line.iOrderId] != null ? oKitchenRemarks[Line.iOrderId].sRemark : "";
                        }
                        catch
                        {
                            sRemark = "";
                        }
                        Room.sKitchenRemark = sRemark;

                        //now we want to load all the meals
                        for (iCol = 0; iCol < _MealsTyps.lstMealsHeader.Count; iCol++)
                        {
                            // Dinner (extra type 1) comes from the next node's line with the same
                            // order, sub item and reservation line; without a match, or on a date
                            // with no next node, the dinner is left out.
                            if (_MealsTyps.lstMealsHeader[iCol].iExtraType == 1)//dinner
                            {
                                if (DateNodeNext == null)
                                {
                                    Meal_ = null;
                                }
                                else
                                {
                                    Meal_ = null;
                                    for (k = 0; Meal_ == null && k < DateNodeNext.lstValues.Count; k++)
                                    {
                                        if (j < DateNode.lstValues.Count)
                                        {
                                            if (
                                                DateNodeNext.lstValues[k].iOrderId == DateNode.lstValues[j].iOrderId &&
                                                DateNodeNext.lstValues[k].iSubItemId == DateNode.lstValues[j].iSubItemId &&
                                                DateNodeNext.lstValues[k].iResLineId == DateNode.lstValues[j].iResLineId
                                            )
                                            {
                                                Meal_ = DateNodeNext.lstValues[k].aaMeals[iCol];
                                            }
                                        }
                                        else
                                        {
                                            Meal_ = DateNodeNext.lstValues[k].aaMeals[iCol];
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Every column other than dinner comes from the same line position
                                // j on the date's own node, or is left out when that node has no
                                // lines.
                                if (DateNode.lstValues.Count > 0)
                                {
                                    Meal_ = DateNode.lstValues[j].aaMeals[iCol];
                                }
                                else
                                {
                                    Meal_ = null;
                                }
                            }

                            if (Meal_ != null)
                            {
                                // Meals with only infants are left out. The room is added to the
                                // day only with its first counted meal, so rooms without counted
                                // meals are absent, and a room whose sKey is already in the day
                                // receives these meals instead.
                                if (Meal_.iAdults > 0 || Meal_.iChilds > 0)
                                {
                                    Meal = new EZCommon.CMealRpt_Meal();
                                    Meal.iAdults = Meal_.iAdults;
                                    Meal.iChilds = Meal_.iChilds;
                                    Meal.iInfants = Meal_.iInfants;
                                    Meal.sRemark = Meal_.sRemark;
                                    Meal.iMealId = _MealsTyps.lstMealsHeader[iCol].iExtraType;
                                    Meal.sMealDesc = _MealsTyps.lstMealsHeader[iCol].sDesc;
                                    if (!Day.dicRooms.ContainsKey(Room.sKey))
                                    { Day.dicRooms.Add(Room.sKey, Room); }
                                    Room = Day.dicRooms[Room.sKey];
                                    Room.lstMeals.Add(Meal);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Head is returned in every case, complete or cut short by an exception.
            return Head;
        }

        ///////////////////////////////////////////////////
        public string GetXml(string sRptName, EZCommon.eLang_t eLang)
        {
            // Builds the XML in three parts: header settings plus the list of meal column names,
            // then per-date sections whose layout depends on the grouping, and for ByOrder the
            // kitchen remarks of the range. Counts come from aDates as left by Fill; the only
            // queries made here are kitchen remarks, sales segment names and translations.
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            System.Xml.XmlDeclaration Declr;
            System.Xml.XmlElement xmlMealsRpt;
            System.Xml.XmlElement xmlElementMeals, xmlMealsList, xmlMeals, xmlTemp,
                xmlRoomView, xmlRooms, xmlTotal, xmlDate, xmlRemarks, xmlLine;
            System.Xml.XmlText txtNode;
            int i, iIndex, iPersons, k;
            // Per-call cache from order id to its kitchen remark; a null value means the order has
            // no remark, so each order is read from the database at most once per call.
            Dictionary<int, CKitchenRemark> oKitchenRemarks = new Dictionary<int, CKitchenRemark>();

            CRoomMeal Meal_;
            CDinningRoomRpt2_Line Line;
            CDinningRoomRpt_DateNode DateNode;
            CDinningRoomRpt_DateNode DateNodeNext;
            int j;
            bool bOk;
            //per day
            Array aMealsAdults, aMealsChilds, aMealsInfants, aMealsAdults_IncludeInPrice, aMealsChilds_IncludeInPrice, aMealsInfants_IncludeInPrice;
            //per sales segment
            Array aSetMealsAdults, aSetMealsChilds, aSetMealsInfants, aSetMealsAdults_IncludeInPrice, aSetMealsChilds_IncludeInPrice, aSetMealsInfants_IncludeInPrice;
            //whole report
            Array aTotalMealsAdults, aTotalMealsChilds, aTotalMealsInfants, aTotalMealsAdults_IncludeInPrice, aTotalMealsChilds_IncludeInPrice, aTotalMealsInfants_IncludeInPrice;
            int iMealIndex = 0;
            int iRowsCount, iCol;

            string sRemark;

            Dictionary<DateTime, List<ST_MealPersons>> Dt_Meals = null;
            // Maps a sales segment to a per-date list of ST_MealPersons, one per meal column;
            // outside BySalesSegment it holds only the bucket keyed 0.
            Dictionary<short, Dictionary<DateTime, List<ST_MealPersons>>> Sales_Days = new Dictionary<short, Dictionary<DateTime, List<ST_MealPersons>>>();
            List<short> lstSales = new List<short>();
            ST_MealPersons MealPersons;
            Dictionary<int, string> dicSales = null;
            DateTime dtDate;

            Declr = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            xmlMealsRpt = xmlDoc.CreateElement("NewDataSet");
            // The declaration is inserted while the document has no root yet, which appends it
            // first, so it precedes NewDataSet in the output.
            xmlDoc.InsertBefore(Declr, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(xmlMealsRpt);

            xmlElementMeals = xmlDoc.CreateElement("sRpt");
            txtNode = xmlDoc.CreateTextNode(sRptName.ToString());
            xmlElementMeals.AppendChild(txtNode);
            xmlMealsRpt.AppendChild(xmlElementMeals);

            xmlElementMeals = xmlDoc.CreateElement("dir");
            // Text direction is rtl only for Hebrew and ltr for every other language.
            txtNode = xmlDoc.CreateTextNode((eLang == EZCommon.eLang_t.Hebrew) ? "rtl" : "ltr");
            xmlElementMeals.AppendChild(txtNode);
            xmlMealsRpt.AppendChild(xmlElementMeals);

            xmlElementMeals = xmlDoc.CreateElement("iLang");
            txtNode = xmlDoc.CreateTextNode(((int)eLang).ToString());
            xmlElementMeals.AppendChild(txtNode);
            xmlMealsRpt.AppendChild(xmlElementMeals);

            xmlElementMeals = xmlDoc.CreateElement("eGroupBy");
            txtNode = xmlDoc.CreateTextNode(((int)_eGroupBy).ToString());
            xmlElementMeals.AppendChild(txtNode);
            xmlMealsRpt.AppendChild(xmlElementMeals);

            xmlElementMeals = xmlDoc.CreateElement("iMealsCount");
            txtNode = xmlDoc.CreateTextNode(_MealsTyps.lstMealsHeader.Count.ToString());
            xmlElementMeals.AppendChild(txtNode);
            xmlMealsRpt.AppendChild(xmlElementMeals);
            // These four settings are written only for ByRes and the two by-room groupings;
            // ByOrder and BySalesSegment output does not contain them.
            if (_eGroupBy == eDinningRoomGroupBy_t.ByRes || _eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
            {
                xmlElementMeals = xmlDoc.CreateElement("iFilter");
                txtNode = xmlDoc.CreateTextNode("1");
                xmlElementMeals.AppendChild(txtNode);
                xmlMealsRpt.AppendChild(xmlElementMeals);

                xmlElementMeals = xmlDoc.CreateElement("bShowDates");
                txtNode = xmlDoc.CreateTextNode("1");
                xmlElementMeals.AppendChild(txtNode);
                xmlMealsRpt.AppendChild(xmlElementMeals);

                xmlElementMeals = xmlDoc.CreateElement("bForPrint");
                txtNode = xmlDoc.CreateTextNode("1");
                xmlElementMeals.AppendChild(txtNode);
                xmlMealsRpt.AppendChild(xmlElementMeals);

                xmlElementMeals = xmlDoc.CreateElement("ePeriod");
                txtNode = xmlDoc.CreateTextNode("2");
                xmlElementMeals.AppendChild(txtNode);
                xmlMealsRpt.AppendChild(xmlElementMeals);
            }

            xmlMealsList = xmlDoc.CreateElement("MealsList");
            xmlMealsRpt.AppendChild(xmlMealsList);
            // One Meal name per column, in the same order as every later per-meal list in the
            // document, so a consumer pairs counts with names by position.
            for (iCol = 0; iCol < _MealsTyps.lstMealsHeader.Count; iCol++)
            {
                xmlMeals = xmlDoc.CreateElement("Meals");
                xmlMealsList.AppendChild(xmlMeals);

                xmlTemp = xmlDoc.CreateElement("Meal");
                xmlMeals.AppendChild(xmlTemp);

                CMealHeader MealHeader = _MealsTyps.lstMealsHeader[iCol];

                xmlElementMeals = xmlDoc.CreateElement("sName");
                txtNode = xmlDoc.CreateTextNode(MealHeader.sDesc);
                xmlElementMeals.AppendChild(txtNode);
                xmlTemp.AppendChild(xmlElementMeals);
            }
            //////////////
            Dt_Meals = null;
            short iSales_Segment = 0;
            ///////////////////////

            if (_eGroupBy == eDinningRoomGroupBy_t.BySalesSegment)
            {
                // Only segments of lines with bHasPersons become sections. Lines of other segments
                // are added into segment 0 below, or skipped when no line with persons has segment
                // 0.
                i = 0;
                for (dtDate = _dtStart; dtDate < _dtEnd; dtDate = dtDate.AddDays(1))
                {
                    DateNode = (CDinningRoomRpt_DateNode)aDates.GetValue(i++);
                    for (j = 0; j < DateNode.lstValues.Count; j++)
                    {
                        if (DateNode.lstValues[j].bHasPersons)
                        {
                            iSales_Segment = DateNode.lstValues[j].iSalesSegment;
                            if (!lstSales.Contains(iSales_Segment))
                            {
                                lstSales.Add(iSales_Segment);
                            }
                        }
                    }
                }
            }
            else
            {
                // Every other grouping uses one bucket keyed 0, which the summing loop below
                // always reads.
                lstSales.Add(iSales_Segment);
            }
            foreach (short iItem in lstSales)
            {
                iSales_Segment = iItem;
                Dt_Meals = new Dictionary<DateTime, List<ST_MealPersons>>();
                Sales_Days.Add(iSales_Segment, Dt_Meals);
                // Every date of the range gets a list with one zeroed entry per column, so the
                // lookups by date and column below find an entry for any node visited.
                for (dtDate = _dtStart; dtDate < _dtEnd; dtDate = dtDate.AddDays(1))
                {
                    List<ST_MealPersons> lstMeals = new List<ST_MealPersons>();
                    for (k = 0; k < _MealsTyps.lstMealsHeader.Count; k++)
                    {
                        MealPersons = new ST_MealPersons();
                        MealPersons.iMealType = _MealsTyps.lstMealsHeader[k].iExtraId;
                        MealPersons.iAdults_Extras = MealPersons.iChilds_Extras = MealPersons.iInfants_Extras = 0;
                        MealPersons.iAdults_IncludeInPrice = MealPersons.iChilds_IncludeInPrice = MealPersons.iInfants_IncludeInPrice = 0;

                        lstMeals.Add(MealPersons);
                    }
                    Dt_Meals.Add(dtDate, lstMeals);
                }
            }

            //now we fill in the data we calculated for each day devided by hotel
            i = 0;
            // Sums every line of every date into its segment's per-date lists, column by column; k
            // follows the line's aaMeals order, which matches the column order. This runs for
            // every grouping, but only the ByOrder and BySalesSegment output reads the result.
            for (dtDate = _dtStart; dtDate < _dtEnd; dtDate = dtDate.AddDays(1))
            {
                DateNode = (CDinningRoomRpt_DateNode)aDates.GetValue(i++);
                foreach (CDinningRoomRpt2_Line Item in DateNode.lstValues)
                {
                    k = 0;
                    foreach (CRoomMeal Item2 in Item.aaMeals)
                    {
                        if (_eGroupBy == eDinningRoomGroupBy_t.BySalesSegment)
                        {
                            try
                            {
                                // A segment missing from Sales_Days throws KeyNotFoundException;
                                // the catch then uses bucket 0 when it exists, and otherwise skips
                                // this column and moves k on so the next column still lines up.
                                Dt_Meals = Sales_Days[Item.iSalesSegment];
                            }
                            catch
                            {
                                if (!Sales_Days.TryGetValue(0, out Dt_Meals))
                                {
                                    k++;
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            Dt_Meals = Sales_Days[0];
                        }

                        MealPersons = Dt_Meals[dtDate][k];

                        // Served counts go to the _Extras fields and in-price counts to the
                        // _IncludeInPrice fields of the same column entry.
                        MealPersons.iAdults_Extras += Item2.iAdults;
                        MealPersons.iChilds_Extras += Item2.iChilds;
                        MealPersons.iInfants_Extras += Item2.iInfants;
                        MealPersons.iAdults_IncludeInPrice += Item2.iAdults_IncludeInPrice;
                        MealPersons.iChilds_IncludeInPrice += Item2.iChilds_IncludeInPrice;
                        MealPersons.iInfants_IncludeInPrice += Item2.iInfants_IncludeInPrice;

                        // The updated entry is stored back at index k; changing only a read-out
                        // copy would leave the list unchanged when ST_MealPersons is a struct.
                        Dt_Meals[dtDate][k] = MealPersons;

                        k++;

                    }
                }
            }
            // Three sets of six counters per column: per date, per segment and for the whole
            // report. int arrays from Array.CreateInstance start at 0, and the per-date and
            // per-segment sets are zeroed again where their scope begins.
            aMealsAdults = Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
            aMealsChilds = Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
            aMealsInfants = Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
            aMealsAdults_IncludeInPrice = Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
            aMealsChilds_IncludeInPrice = Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
            aMealsInfants_IncludeInPrice = Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);

            aSetMealsAdults = Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
            aSetMealsChilds = Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
            aSetMealsInfants = Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
            aSetMealsAdults_IncludeInPrice = Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
            aSetMealsChilds_IncludeInPrice = Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
            aSetMealsInfants_IncludeInPrice = Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);

            aTotalMealsAdults = Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
            aTotalMealsChilds = Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
            aTotalMealsInfants = Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
            aTotalMealsAdults_IncludeInPrice = Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
            aTotalMealsChilds_IncludeInPrice = Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
            aTotalMealsInfants_IncludeInPrice = Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);

            for (i = 0; i < aMealsAdults.Length; i++)
            {
                aTotalMealsAdults.SetValue(0, i);
                aTotalMealsChilds.SetValue(0, i);
                aTotalMealsInfants_IncludeInPrice.SetValue(0, i);
                aTotalMealsAdults_IncludeInPrice.SetValue(0, i);
                aTotalMealsChilds_IncludeInPrice.SetValue(0, i);
                aTotalMealsInfants.SetValue(0, i);
            }

            // ByOrder and BySalesSegment print only sums: per segment a SalesSegment element with
            // one DayDevide per date holding per-column totals, then the segment total, and after
            // all segments the report total.
            if (_eGroupBy == eDinningRoomGroupBy_t.ByOrder || _eGroupBy == eDinningRoomGroupBy_t.BySalesSegment)
            {
                //first we write all line we calculated
                foreach (KeyValuePair<short, Dictionary<DateTime, List<ST_MealPersons>>> pair in Sales_Days)
                {
                    Dt_Meals = pair.Value;

                    xmlRoomView = xmlDoc.CreateElement("SalesSegment");
                    xmlMealsRpt.AppendChild(xmlRoomView);

                    if (_eGroupBy == eDinningRoomGroupBy_t.BySalesSegment)
                    {
                        xmlElementMeals = xmlDoc.CreateElement("iSalesSegment");
                        txtNode = xmlDoc.CreateTextNode(pair.Key.ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlRoomView.AppendChild(xmlElementMeals);
                        // Segment names are loaded once per call: key 0 gets the translated
                        // "WithOut" and "SalesSegment" texts, and the rest come from the status
                        // table, first column as id and second as name. A segment missing from
                        // that table makes the lookup below throw, and GetXml has no catch for it.
                        if (dicSales == null)
                        {
                            dicSales = new Dictionary<int, string>();
                            dicSales.Add(0, _DBInterface.Translate("WithOut", eLang) + " " + _DBInterface.Translate("SalesSegment", eLang));
                            DataSet dsSales = _DBInterface.dstblStatus(_iItemId, "SalesSegment");
                            for (i = 0; i < dsSales.Tables[0].Rows.Count; i++)
                            {
                                dicSales.Add(Convert.ToInt32(dsSales.Tables[0].Rows[i][0]), dsSales.Tables[0].Rows[i][1].ToString());
                            }
                        }
                        xmlElementMeals = xmlDoc.CreateElement("sSalesSegment");
                        txtNode = xmlDoc.CreateTextNode(dicSales[pair.Key]);
                        xmlElementMeals.AppendChild(txtNode);
                        xmlRoomView.AppendChild(xmlElementMeals);
                    }
                    // Segment counters restart at zero for each segment; the report counters keep
                    // adding across all segments.
                    for (i = 0; i < aSetMealsAdults.Length; i++)
                    {
                        aSetMealsAdults.SetValue(0, i);
                        aSetMealsChilds.SetValue(0, i);
                        aSetMealsInfants.SetValue(0, i);
                        aSetMealsAdults_IncludeInPrice.SetValue(0, i);
                        aSetMealsChilds_IncludeInPrice.SetValue(0, i);
                        aSetMealsInfants_IncludeInPrice.SetValue(0, i);
                    }
                    iIndex = 0;
                    for (dtDate = _dtStart; dtDate < _dtEnd; dtDate = dtDate.AddDays(1))
                    {
                        for (i = 0; i < aMealsAdults.Length; i++)
                        {
                            aMealsAdults.SetValue(0, i);
                            aMealsChilds.SetValue(0, i);
                            aMealsInfants.SetValue(0, i);
                            aMealsAdults_IncludeInPrice.SetValue(0, i);
                            aMealsChilds_IncludeInPrice.SetValue(0, i);
                            aMealsInfants_IncludeInPrice.SetValue(0, i);
                        }

                        xmlDate = xmlDoc.CreateElement("DayDevide");
                        xmlRoomView.AppendChild(xmlDate);

                        DateNode = (CDinningRoomRpt_DateNode)aDates.GetValue(iIndex++);

                        Dictionary<DateTime, List<ST_MealPersons>> lstMeals = pair.Value;
                        // Every date visited here was given a list when Sales_Days was built, so
                        // the lookup by date finds an entry.
                        List<ST_MealPersons> lstMealsPerDay = lstMeals[dtDate];

                        xmlTemp = xmlDoc.CreateElement("dtDate");
                        txtNode = xmlDoc.CreateTextNode(dtDate.ToShortDateString());
                        xmlTemp.AppendChild(txtNode);
                        xmlDate.AppendChild(xmlTemp);

                        xmlTemp = xmlDoc.CreateElement("sDayWeek");
                        // Weekday text comes from CMisc for the weekday number and the report
                        // language.
                        txtNode = xmlDoc.CreateTextNode(CMisc.sDayOfWeek((int)dtDate.DayOfWeek, eLang));
                        xmlTemp.AppendChild(txtNode);
                        xmlDate.AppendChild(xmlTemp);

                        // Each column's per-date values are added to the date, segment and report
                        // counters at once, so the three levels stay consistent.
                        for (k = 0; k < _MealsTyps.lstMealsHeader.Count; k++)
                        {
                            aMealsAdults.SetValue((Convert.ToInt32(aMealsAdults.GetValue(k)) + lstMealsPerDay[k].iAdults_Extras), k);
                            aMealsChilds.SetValue((Convert.ToInt32(aMealsChilds.GetValue(k)) + lstMealsPerDay[k].iChilds_Extras), k);
                            aMealsInfants.SetValue((Convert.ToInt32(aMealsInfants.GetValue(k)) + lstMealsPerDay[k].iInfants_Extras), k);
                            aMealsAdults_IncludeInPrice.SetValue((Convert.ToInt32(aMealsAdults_IncludeInPrice.GetValue(k)) + lstMealsPerDay[k].iAdults_IncludeInPrice), k);
                            aMealsChilds_IncludeInPrice.SetValue((Convert.ToInt32(aMealsChilds_IncludeInPrice.GetValue(k)) + lstMealsPerDay[k].iChilds_IncludeInPrice), k);
                            aMealsInfants_IncludeInPrice.SetValue((Convert.ToInt32(aMealsInfants_IncludeInPrice.GetValue(k)) + lstMealsPerDay[k].iInfants_IncludeInPrice), k);

                            aSetMealsAdults.SetValue((Convert.ToInt32(aSetMealsAdults.GetValue(k)) + lstMealsPerDay[k].iAdults_Extras), k);
                            aSetMealsChilds.SetValue((Convert.ToInt32(aSetMealsChilds.GetValue(k)) + lstMealsPerDay[k].iChilds_Extras), k);
                            aSetMealsInfants.SetValue((Convert.ToInt32(aSetMealsInfants.GetValue(k)) + lstMealsPerDay[k].iInfants_Extras), k);
                            aSetMealsAdults_IncludeInPrice.SetValue((Convert.ToInt32(aSetMealsAdults_IncludeInPrice.GetValue(k)) + lstMealsPerDay[k].iAdults_IncludeInPrice), k);
                            aSetMealsChilds_IncludeInPrice.SetValue((Convert.ToInt32(aSetMealsChilds_IncludeInPrice.GetValue(k)) + lstMealsPerDay[k].iChilds_IncludeInPrice), k);
                            aSetMealsInfants_IncludeInPrice.SetValue((Convert.ToInt32(aSetMealsInfants_IncludeInPrice.GetValue(k)) + lstMealsPerDay[k].iInfants_IncludeInPrice), k);

                            aTotalMealsAdults.SetValue((Convert.ToInt32(aTotalMealsAdults.GetValue(k)) + lstMealsPerDay[k].iAdults_Extras), k);
                            aTotalMealsChilds.SetValue((Convert.ToInt32(aTotalMealsChilds.GetValue(k)) + lstMealsPerDay[k].iChilds_Extras), k);
                            aTotalMealsInfants.SetValue((Convert.ToInt32(aTotalMealsInfants.GetValue(k)) + lstMealsPerDay[k].iInfants_Extras), k);
                            aTotalMealsAdults_IncludeInPrice.SetValue((Convert.ToInt32(aTotalMealsAdults_IncludeInPrice.GetValue(k)) + lstMealsPerDay[k].iAdults_IncludeInPrice), k);
                            aTotalMealsChilds_IncludeInPrice.SetValue((Convert.ToInt32(aTotalMealsChilds_IncludeInPrice.GetValue(k)) + lstMealsPerDay[k].iChilds_IncludeInPrice), k);
                            aTotalMealsInfants_IncludeInPrice.SetValue((Convert.ToInt32(aTotalMealsInfants_IncludeInPrice.GetValue(k)) + lstMealsPerDay[k].iInfants_IncludeInPrice), k);
                        }

                        xmlTotal = xmlDoc.CreateElement("Total");
                        xmlDate.AppendChild(xmlTotal);
                        for (i = 0; i < aMealsAdults.Length; i++)
                        {
                            xmlTemp = xmlDoc.CreateElement("Meal");
                            xmlTotal.AppendChild(xmlTemp);

                            // iPersons counts adults plus children; infants are printed separately
                            // and not included. Example: 3 adults, 2 children and 1 infant give
                            // iPersons 5.
                            iPersons = Convert.ToInt32(aMealsAdults.GetValue(i)) + Convert.ToInt32(aMealsChilds.GetValue(i));

                            xmlElementMeals = xmlDoc.CreateElement("iPersons");
                            txtNode = xmlDoc.CreateTextNode(iPersons.ToString());
                            xmlElementMeals.AppendChild(txtNode);
                            xmlTemp.AppendChild(xmlElementMeals);

                            xmlElementMeals = xmlDoc.CreateElement("iAdults");
                            txtNode = xmlDoc.CreateTextNode(aMealsAdults.GetValue(i).ToString());
                            xmlElementMeals.AppendChild(txtNode);
                            xmlTemp.AppendChild(xmlElementMeals);

                            xmlElementMeals = xmlDoc.CreateElement("iChilds");
                            txtNode = xmlDoc.CreateTextNode(aMealsChilds.GetValue(i).ToString());
                            xmlElementMeals.AppendChild(txtNode);
                            xmlTemp.AppendChild(xmlElementMeals);

                            xmlElementMeals = xmlDoc.CreateElement("iInfants");
                            txtNode = xmlDoc.CreateTextNode(aMealsInfants.GetValue(i).ToString());
                            xmlElementMeals.AppendChild(txtNode);
                            xmlTemp.AppendChild(xmlElementMeals);

                            xmlElementMeals = xmlDoc.CreateElement("iPersons_IncludeInPrice");
                            txtNode = xmlDoc.CreateTextNode((Convert.ToInt32(aMealsAdults_IncludeInPrice.GetValue(i)) + Convert.ToInt32(aMealsChilds_IncludeInPrice.GetValue(i))).ToString());
                            xmlElementMeals.AppendChild(txtNode);
                            xmlTemp.AppendChild(xmlElementMeals);

                            xmlElementMeals = xmlDoc.CreateElement("iAdults_IncludeInPrice");
                            txtNode = xmlDoc.CreateTextNode(aMealsAdults_IncludeInPrice.GetValue(i).ToString());
                            xmlElementMeals.AppendChild(txtNode);
                            xmlTemp.AppendChild(xmlElementMeals);

                            xmlElementMeals = xmlDoc.CreateElement("iChilds_IncludeInPrice");
                            txtNode = xmlDoc.CreateTextNode(aMealsChilds_IncludeInPrice.GetValue(i).ToString());
                            xmlElementMeals.AppendChild(txtNode);
                            xmlTemp.AppendChild(xmlElementMeals);

                            xmlElementMeals = xmlDoc.CreateElement("iInfants_IncludeInPrice");
                            txtNode = xmlDoc.CreateTextNode(aMealsInfants_IncludeInPrice.GetValue(i).ToString());
                            xmlElementMeals.AppendChild(txtNode);
                            xmlTemp.AppendChild(xmlElementMeals);
                        }

                    }

                    // Segment total, written after all of the segment's dates, with the same
                    // fields as each date's total.
                    xmlTotal = xmlDoc.CreateElement("Total");
                    xmlRoomView.AppendChild(xmlTotal);
                    for (i = 0; i < aSetMealsAdults.Length; i++)
                    {
                        xmlTemp = xmlDoc.CreateElement("Meal");
                        xmlTotal.AppendChild(xmlTemp);

                        xmlElementMeals = xmlDoc.CreateElement("iPersons");
                        txtNode = xmlDoc.CreateTextNode((Convert.ToInt32(aSetMealsAdults.GetValue(i)) + Convert.ToInt32(aSetMealsChilds.GetValue(i))).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iAdults");
                        txtNode = xmlDoc.CreateTextNode(aSetMealsAdults.GetValue(i).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iChilds");
                        txtNode = xmlDoc.CreateTextNode(aSetMealsChilds.GetValue(i).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iInfants");
                        txtNode = xmlDoc.CreateTextNode(aSetMealsInfants.GetValue(i).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iPersons_IncludeInPrice");
                        txtNode = xmlDoc.CreateTextNode((Convert.ToInt32(aSetMealsAdults_IncludeInPrice.GetValue(i)) + Convert.ToInt32(aSetMealsChilds_IncludeInPrice.GetValue(i))).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iAdults_IncludeInPrice");
                        txtNode = xmlDoc.CreateTextNode(aSetMealsAdults_IncludeInPrice.GetValue(i).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iChilds_IncludeInPrice");
                        txtNode = xmlDoc.CreateTextNode(aSetMealsChilds_IncludeInPrice.GetValue(i).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iInfants_IncludeInPrice");
                        txtNode = xmlDoc.CreateTextNode(aSetMealsInfants_IncludeInPrice.GetValue(i).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);
                    }
                }

                //create the total for the report
                xmlTotal = xmlDoc.CreateElement("Total");
                // Report total across every segment and date, appended directly under the root.
                xmlMealsRpt.AppendChild(xmlTotal);
                for (i = 0; i < aTotalMealsAdults.Length; i++)
                {
                    xmlTemp = xmlDoc.CreateElement("Meal");
                    xmlTotal.AppendChild(xmlTemp);

                    xmlElementMeals = xmlDoc.CreateElement("iPersons");
                    txtNode = xmlDoc.CreateTextNode((Convert.ToInt32(aTotalMealsAdults.GetValue(i)) + Convert.ToInt32(aTotalMealsChilds.GetValue(i))).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iAdults");
                    txtNode = xmlDoc.CreateTextNode(aTotalMealsAdults.GetValue(i).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iChilds");
                    txtNode = xmlDoc.CreateTextNode(aTotalMealsChilds.GetValue(i).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iInfants");
                    txtNode = xmlDoc.CreateTextNode(aTotalMealsInfants.GetValue(i).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iPersons_IncludeInPrice");
                    txtNode = xmlDoc.CreateTextNode((Convert.ToInt32(aTotalMealsAdults_IncludeInPrice.GetValue(i)) + Convert.ToInt32(aTotalMealsChilds_IncludeInPrice.GetValue(i))).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iAdults_IncludeInPrice");
                    txtNode = xmlDoc.CreateTextNode(aTotalMealsAdults_IncludeInPrice.GetValue(i).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iChilds_IncludeInPrice");
                    txtNode = xmlDoc.CreateTextNode(aTotalMealsChilds_IncludeInPrice.GetValue(i).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iInfants_IncludeInPrice");
                    txtNode = xmlDoc.CreateTextNode(aTotalMealsInfants_IncludeInPrice.GetValue(i).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);
                }
            }
            else if (_eGroupBy == eDinningRoomGroupBy_t.ByRes)
            {
                //first we write all line we calculated
                iIndex = 0;
                // ByRes prints each line with persons as a Room of its order, with served and
                // in-price counts and the meal remark for every column, and adds the order's
                // kitchen remark to the date's Remarks element once.
                for (dtDate = _dtStart; dtDate < _dtEnd; dtDate = dtDate.AddDays(1))
                {
                    for (i = 0; i < aMealsAdults.Length; i++)
                    {
                        aMealsAdults.SetValue(0, i);
                        aMealsChilds.SetValue(0, i);
                        aMealsInfants.SetValue(0, i);
                        aMealsAdults_IncludeInPrice.SetValue(0, i);
                        aMealsChilds_IncludeInPrice.SetValue(0, i);
                        aMealsInfants_IncludeInPrice.SetValue(0, i);
                    }
                    xmlDate = xmlDoc.CreateElement("DayDevide");
                    xmlMealsRpt.AppendChild(xmlDate);

                    DateNode = (CDinningRoomRpt_DateNode)aDates.GetValue(iIndex++);
                    //write all remarks if exists
                    xmlRemarks = xmlDoc.CreateElement("Remarks");
                    xmlDate.AppendChild(xmlRemarks);

                    xmlTemp = xmlDoc.CreateElement("iLinesCount");
                    txtNode = xmlDoc.CreateTextNode((1).ToString());
                    xmlTemp.AppendChild(txtNode);
                    xmlRemarks.AppendChild(xmlTemp);

                    xmlTemp = xmlDoc.CreateElement("dtDate");
                    txtNode = xmlDoc.CreateTextNode(DateNode.dtDate.ToShortDateString());
                    xmlTemp.AppendChild(txtNode);
                    xmlDate.AppendChild(xmlTemp);

                    xmlTemp = xmlDoc.CreateElement("sDayWeek");
                    txtNode = xmlDoc.CreateTextNode(CMisc.sDayOfWeek((int)DateNode.dtDate.DayOfWeek, eLang));
                    xmlTemp.AppendChild(txtNode);
                    xmlDate.AppendChild(xmlTemp);

                    // Lines without persons are left out of this view and out of its totals.
                    for (i = 0; i < DateNode.lstValues.Count; i++)
                    {
                        //list line view will show just events with records
                        if (DateNode.lstValues[i].bHasPersons)
                        {
                            xmlRooms = xmlDoc.CreateElement("Room");
                            xmlDate.AppendChild(xmlRooms);
                            xmlElementMeals = xmlDoc.CreateElement("Day");
                            xmlRooms.AppendChild(xmlElementMeals);

                            if (oKitchenRemarks.ContainsKey(DateNode.lstValues[i].iOrderId) == false)
                            {
                                // The cached CKitchenRemark keeps the date on which the order was
                                // first met in this call, and that date, not the current one, is
                                // what WriteKitchenRemark_To_Xml prints.
                                sRemark = GetKitchenRemark(_iItemId, DateNode.lstValues[i].iOrderId);
                                oKitchenRemarks.Add(DateNode.lstValues[i].iOrderId, string.IsNullOrEmpty(sRemark) ? null : new CKitchenRemark(DateNode.dtDate, DateNode.lstValues[i].iOrderId, DateNode.lstValues[i].iOrderId, DateNode.lstValues[i].sClientName, sRemark));
                            }


                            xmlTemp = xmlDoc.CreateElement("iOrderId");
                            txtNode = xmlDoc.CreateTextNode(DateNode.lstValues[i].iOrderId.ToString());
                            xmlTemp.AppendChild(txtNode);
                            xmlElementMeals.AppendChild(xmlTemp);

                            xmlTemp = xmlDoc.CreateElement("sClientName");
                            txtNode = xmlDoc.CreateTextNode(DateNode.lstValues[i].sClientName);
                            xmlTemp.AppendChild(txtNode);
                            xmlElementMeals.AppendChild(xmlTemp);

                            try
                            {
                                // The try turns any failed lookup into an empty remark, which
                                // clears bHasKitchenRemark and skips writing the remark below.
                                sRemark = oKitchenRemarks[DateNode.lstValues[i].iOrderId] != null ? oKitchenRemarks[DateNode.lstValues[i].iOrderId].sRemark : "";
                            }
                            catch
                            {
                                sRemark = "";
                            }
                            xmlTemp = xmlDoc.CreateElement("bHasKitchenRemark");
                            txtNode = xmlDoc.CreateTextNode((sRemark.Length > 0) ? "1" : "0");
                            xmlTemp.AppendChild(txtNode);
                            xmlElementMeals.AppendChild(xmlTemp);

                            xmlElementMeals = xmlDoc.CreateElement("Meals");
                            xmlRooms.AppendChild(xmlElementMeals);

                            //now we want to load all the meals
                            for (iCol = 0; iCol < _MealsTyps.lstMealsHeader.Count; iCol++)
                            {
                                xmlMeals = xmlDoc.CreateElement("Meal");
                                xmlElementMeals.AppendChild(xmlMeals);

                                // Every column of the line is printed, so each Room's Meal list
                                // has one entry per MealsList name.
                                Meal_ = DateNode.lstValues[i].aaMeals[iCol];
                                if (Meal_ != null)
                                {
                                    xmlTemp = xmlDoc.CreateElement("iAdults");
                                    txtNode = xmlDoc.CreateTextNode(Meal_.iAdults.ToString());
                                    xmlTemp.AppendChild(txtNode);
                                    xmlMeals.AppendChild(xmlTemp);
                                    xmlTemp = xmlDoc.CreateElement("iChilds");
                                    txtNode = xmlDoc.CreateTextNode(Meal_.iChilds.ToString());
                                    xmlTemp.AppendChild(txtNode);
                                    xmlMeals.AppendChild(xmlTemp);

                                    xmlTemp = xmlDoc.CreateElement("iInfants");
                                    txtNode = xmlDoc.CreateTextNode(Meal_.iInfants.ToString());
                                    xmlTemp.AppendChild(txtNode);
                                    xmlMeals.AppendChild(xmlTemp);

                                    xmlTemp = xmlDoc.CreateElement("iAdults_IncludeInPrice");
                                    txtNode = xmlDoc.CreateTextNode(Meal_.iAdults_IncludeInPrice.ToString());
                                    xmlTemp.AppendChild(txtNode);
                                    xmlMeals.AppendChild(xmlTemp);
                                    xmlTemp = xmlDoc.CreateElement("iChilds_IncludeInPrice");
                                    txtNode = xmlDoc.CreateTextNode(Meal_.iChilds_IncludeInPrice.ToString());
                                    xmlTemp.AppendChild(txtNode);
                                    xmlMeals.AppendChild(xmlTemp);

                                    xmlTemp = xmlDoc.CreateElement("iInfants_IncludeInPrice");
                                    txtNode = xmlDoc.CreateTextNode(Meal_.iInfants_IncludeInPrice.ToString());
                                    xmlTemp.AppendChild(txtNode);
                                    xmlMeals.AppendChild(xmlTemp);

                                    xmlTemp = xmlDoc.CreateElement("sRemark");
                                    txtNode = xmlDoc.CreateTextNode(Meal_.sRemark);
                                    xmlTemp.AppendChild(txtNode);
                                    xmlMeals.AppendChild(xmlTemp);

                                    xmlTemp = xmlDoc.CreateElement("iRemarkLength");
                                    txtNode = xmlDoc.CreateTextNode(Meal_.sRemark.Length.ToString());
                                    xmlTemp.AppendChild(txtNode);
                                    xmlMeals.AppendChild(xmlTemp);

                                    aMealsAdults.SetValue((Convert.ToInt32(aMealsAdults.GetValue(iCol)) + Meal_.iAdults), iCol);
                                    aMealsChilds.SetValue((Convert.ToInt32(aMealsChilds.GetValue(iCol)) + Meal_.iChilds), iCol);
                                    aMealsInfants.SetValue((Convert.ToInt32(aMealsInfants.GetValue(iCol)) + Meal_.iInfants), iCol);
                                    aMealsAdults_IncludeInPrice.SetValue((Convert.ToInt32(aMealsAdults_IncludeInPrice.GetValue(iCol)) + Meal_.iAdults_IncludeInPrice), iCol);
                                    aMealsChilds_IncludeInPrice.SetValue((Convert.ToInt32(aMealsChilds_IncludeInPrice.GetValue(iCol)) + Meal_.iChilds_IncludeInPrice), iCol);
                                    aMealsInfants_IncludeInPrice.SetValue((Convert.ToInt32(aMealsInfants_IncludeInPrice.GetValue(iCol)) + Meal_.iInfants_IncludeInPrice), iCol);

                                    aTotalMealsAdults.SetValue((Convert.ToInt32(aTotalMealsAdults.GetValue(iCol)) + Meal_.iAdults), iCol);
                                    aTotalMealsChilds.SetValue((Convert.ToInt32(aTotalMealsChilds.GetValue(iCol)) + Meal_.iChilds), iCol);
                                    aTotalMealsInfants.SetValue((Convert.ToInt32(aTotalMealsInfants.GetValue(iCol)) + Meal_.iInfants), iCol);
                                    aTotalMealsAdults_IncludeInPrice.SetValue((Convert.ToInt32(aTotalMealsAdults_IncludeInPrice.GetValue(iCol)) + Meal_.iAdults_IncludeInPrice), iCol);
                                    aTotalMealsChilds_IncludeInPrice.SetValue((Convert.ToInt32(aTotalMealsChilds_IncludeInPrice.GetValue(iCol)) + Meal_.iChilds_IncludeInPrice), iCol);
                                    aTotalMealsInfants_IncludeInPrice.SetValue((Convert.ToInt32(aTotalMealsInfants_IncludeInPrice.GetValue(iCol)) + Meal_.iInfants_IncludeInPrice), iCol);
                                }
                            }

                            // A non-empty sRemark means the cached entry for this order is not
                            // null, so the remark object passed on can be read.
                            if (sRemark.Length > 0)
                            {
                                WriteKitchenRemark_To_Xml(oKitchenRemarks[DateNode.lstValues[i].iOrderId], dtDate, xmlDoc, xmlRemarks);
                            }
                        }
                    }

                    xmlTotal = xmlDoc.CreateElement("Total");
                    xmlDate.AppendChild(xmlTotal);
                    for (i = 0; i < aMealsAdults.Length; i++)
                    {
                        xmlTemp = xmlDoc.CreateElement("Meal");
                        xmlTotal.AppendChild(xmlTemp);

                        xmlElementMeals = xmlDoc.CreateElement("iPersons");
                        txtNode = xmlDoc.CreateTextNode((Convert.ToInt32(aMealsAdults.GetValue(i)) + Convert.ToInt32(aMealsChilds.GetValue(i))).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iAdults");
                        txtNode = xmlDoc.CreateTextNode(aMealsAdults.GetValue(i).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iChilds");
                        txtNode = xmlDoc.CreateTextNode(aMealsChilds.GetValue(i).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iInfants");
                        txtNode = xmlDoc.CreateTextNode(aMealsInfants.GetValue(i).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iPersons_IncludeInPrice");
                        txtNode = xmlDoc.CreateTextNode((Convert.ToInt32(aMealsAdults_IncludeInPrice.GetValue(i)) + Convert.ToInt32(aMealsChilds_IncludeInPrice.GetValue(i))).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iAdults_IncludeInPrice");
                        txtNode = xmlDoc.CreateTextNode(aMealsAdults_IncludeInPrice.GetValue(i).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iChilds_IncludeInPrice");
                        txtNode = xmlDoc.CreateTextNode(aMealsChilds_IncludeInPrice.GetValue(i).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iInfants_IncludeInPrice");
                        txtNode = xmlDoc.CreateTextNode(aMealsInfants_IncludeInPrice.GetValue(i).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);
                    }
                }
                //create the total for the report
                xmlTotal = xmlDoc.CreateElement("Total");
                xmlMealsRpt.AppendChild(xmlTotal);
                for (i = 0; i < aTotalMealsAdults.Length; i++)
                {
                    xmlTemp = xmlDoc.CreateElement("Meal");
                    xmlTotal.AppendChild(xmlTemp);

                    xmlElementMeals = xmlDoc.CreateElement("iPersons");
                    txtNode = xmlDoc.CreateTextNode((Convert.ToInt32(aTotalMealsAdults.GetValue(i)) + Convert.ToInt32(aTotalMealsChilds.GetValue(i))).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iAdults");
                    txtNode = xmlDoc.CreateTextNode(aTotalMealsAdults.GetValue(i).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iChilds");
                    txtNode = xmlDoc.CreateTextNode(aTotalMealsChilds.GetValue(i).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iInfants");
                    txtNode = xmlDoc.CreateTextNode(aTotalMealsInfants.GetValue(i).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iPersons_IncludeInPrice");
                    txtNode = xmlDoc.CreateTextNode((Convert.ToInt32(aTotalMealsAdults_IncludeInPrice.GetValue(i)) + Convert.ToInt32(aTotalMealsChilds_IncludeInPrice.GetValue(i))).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iAdults_IncludeInPrice");
                    txtNode = xmlDoc.CreateTextNode(aTotalMealsAdults_IncludeInPrice.GetValue(i).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iChilds_IncludeInPrice");
                    txtNode = xmlDoc.CreateTextNode(aTotalMealsChilds_IncludeInPrice.GetValue(i).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iInfants_IncludeInPrice");
                    txtNode = xmlDoc.CreateTextNode(aTotalMealsInfants_IncludeInPrice.GetValue(i).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);
                }

            }
            else if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom)
            {
                // ByRoom prints a Room for every line, with or without persons, and marks it with
                // bHasPersons. Only served counts are summed, so the totals here have no
                // _IncludeInPrice fields.
                i = 0;
                iMealIndex = 0;
                for (dtDate = _dtStart; dtDate < _dtEnd; dtDate = dtDate.AddDays(1))
                {
                    for (j = 0; j < aMealsAdults.Length; j++)
                    {
                        aMealsAdults.SetValue(0, j);
                        aMealsChilds.SetValue(0, j);
                        aMealsInfants.SetValue(0, j);
                    }
                    xmlDate = xmlDoc.CreateElement("DayDevide");
                    xmlMealsRpt.AppendChild(xmlDate);

                    //write all remarks if exists
                    xmlRemarks = xmlDoc.CreateElement("Remarks");
                    xmlDate.AppendChild(xmlRemarks);

                    xmlTemp = xmlDoc.CreateElement("iLinesCount");
                    txtNode = xmlDoc.CreateTextNode((1).ToString());
                    xmlTemp.AppendChild(txtNode);
                    xmlRemarks.AppendChild(xmlTemp);

                    DateNode = (CDinningRoomRpt_DateNode)aDates.GetValue(iMealIndex++);
                    DateNodeNext = null;
                    // The test holds for every date the loop visits, since dtDate is below _dtEnd,
                    // so DateNodeNext is always read; this relies on ByRoom's extra node at index
                    // _iDays - 1.
                    if (dtDate.AddDays(1) < _dtEnd.AddDays(1))
                    {
                        DateNodeNext = (CDinningRoomRpt_DateNode)aDates.GetValue(iMealIndex);
                    }

                    //write all calculated lines
                    xmlTemp = xmlDoc.CreateElement("dtDate");
                    txtNode = xmlDoc.CreateTextNode(DateNode.dtDate.ToShortDateString());
                    xmlTemp.AppendChild(txtNode);
                    xmlDate.AppendChild(xmlTemp);

                    xmlTemp = xmlDoc.CreateElement("sDayWeek");
                    txtNode = xmlDoc.CreateTextNode(CMisc.sDayOfWeek((int)DateNode.dtDate.DayOfWeek, eLang));
                    xmlTemp.AppendChild(txtNode);
                    xmlDate.AppendChild(xmlTemp);

                    // A date without lines lists the next node's lines instead, so rooms whose
                    // only meal is booked on the following node still appear.
                    iRowsCount = DateNode.lstValues.Count;
                    if (iRowsCount == 0)
                    {
                        iRowsCount = DateNodeNext.lstValues.Count;
                    }
                    for (j = 0; j < iRowsCount; j++)
                    {
                        bOk = false;
                        xmlRooms = xmlDoc.CreateElement("Room");
                        xmlDate.AppendChild(xmlRooms);
                        Line = null;
                        if (DateNode.lstValues.Count > 0)
                        {
                            Line = DateNode.lstValues[j];
                        }
                        else
                        {
                            Line = DateNodeNext.lstValues[j];
                        }
                        xmlTemp = xmlDoc.CreateElement("iSubItemId");
                        txtNode = xmlDoc.CreateTextNode(Line.iSubItemId.ToString());
                        xmlTemp.AppendChild(txtNode);
                        xmlRooms.AppendChild(xmlTemp);

                        xmlTemp = xmlDoc.CreateElement("sRoomType");
                        txtNode = xmlDoc.CreateTextNode(Line.sSubItemName);
                        xmlTemp.AppendChild(txtNode);
                        xmlRooms.AppendChild(xmlTemp);

                        xmlTemp = xmlDoc.CreateElement("iRoomId");
                        txtNode = xmlDoc.CreateTextNode(Line.iRoomId.ToString());
                        xmlTemp.AppendChild(txtNode);
                        xmlRooms.AppendChild(xmlTemp);

                        xmlTemp = xmlDoc.CreateElement("sName");
                        txtNode = xmlDoc.CreateTextNode(Line.sRoomName);
                        xmlTemp.AppendChild(txtNode);
                        xmlRooms.AppendChild(xmlTemp);

                        // iSort comes from the room table through SetSubItemName and lets the
                        // consumer order rooms.
                        xmlTemp = xmlDoc.CreateElement("iSort");
                        txtNode = xmlDoc.CreateTextNode(Line.iSort.ToString());
                        xmlTemp.AppendChild(txtNode);
                        xmlRooms.AppendChild(xmlTemp);

                        //write onw line for double click
                        xmlElementMeals = xmlDoc.CreateElement("Day");
                        xmlRooms.AppendChild(xmlElementMeals);

                        // Same per-call kitchen remark cache as in ByRes; the remark keeps the
                        // date on which its order was first met.
                        if (oKitchenRemarks.ContainsKey(Line.iOrderId) == false)
                        {
                            sRemark = GetKitchenRemark(_iItemId, Line.iOrderId);
                            oKitchenRemarks.Add(Line.iOrderId, string.IsNullOrEmpty(sRemark) ? null : new CKitchenRemark(DateNode.dtDate, Line.iOrderId, Line.iOrderId, Line.sClientName, sRemark));
                        }

                        xmlTemp = xmlDoc.CreateElement("iOrderId");
                        txtNode = xmlDoc.CreateTextNode(Line.iOrderId.ToString());
                        xmlTemp.AppendChild(txtNode);
                        xmlElementMeals.AppendChild(xmlTemp);

                        xmlTemp = xmlDoc.CreateElement("sClientName");
                        txtNode = xmlDoc.CreateTextNode(Line.sClientName);
                        xmlTemp.AppendChild(txtNode);
                        xmlElementMeals.AppendChild(xmlTemp);

                        try
                        {
                            sRemark = oKitchenRemarks[Line.iOrderId] != null ? oKitchenRemarks[Line.iOrderId].sRemark : "";
                        }
                        catch
                        {
                            sRemark = "";
                        }
                        xmlTemp = xmlDoc.CreateElement("bHasKitchenRemark");
                        txtNode = xmlDoc.CreateTextNode((sRemark.Length > 0) ? "1" : "0");
                        xmlTemp.AppendChild(txtNode);
                        xmlElementMeals.AppendChild(xmlTemp);

                        xmlElementMeals = xmlDoc.CreateElement("Meals");
                        xmlRooms.AppendChild(xmlElementMeals);
                        //now we want to load all the meals
                        for (iCol = 0; iCol < _MealsTyps.lstMealsHeader.Count; iCol++)
                        {
                            // A Meal element is written for every column even when no meal is
                            // found, so each Room's Meal list stays aligned with MealsList.
                            xmlMeals = xmlDoc.CreateElement("Meal");
                            xmlElementMeals.AppendChild(xmlMeals);

                            // Dinner comes from the next node's line with the same order, sub item
                            // and reservation line. When the date has no lines of its own, the
                            // next node's line at the same position is used.
                            if (_MealsTyps.lstMealsHeader[iCol].iExtraType == 1)//dinner
                            {
                                if (DateNodeNext == null)
                                {
                                    Meal_ = null;
                                }
                                else
                                {
                                    Meal_ = null;
                                    for (k = 0; Meal_ == null && k < DateNodeNext.lstValues.Count; k++)
                                    {
                                        if (j < DateNode.lstValues.Count)
                                        {
                                            if (
                                                DateNodeNext.lstValues[k].iOrderId == DateNode.lstValues[j].iOrderId &&
                                                DateNodeNext.lstValues[k].iSubItemId == DateNode.lstValues[j].iSubItemId &&
                                                DateNodeNext.lstValues[k].iResLineId == DateNode.lstValues[j].iResLineId
                                            )
                                            {
                                                Meal_ = DateNodeNext.lstValues[k].aaMeals[iCol];
                                            }
                                        }
                                        else
                                        {
                                            Meal_ = DateNodeNext.lstValues[j].aaMeals[iCol];
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Every other column comes from line j of the date's own node, and
                                // is empty when that node has no lines.
                                if (DateNode.lstValues.Count > 0)
                                {
                                    Meal_ = DateNode.lstValues[j].aaMeals[iCol];
                                }
                                else
                                {
                                    Meal_ = null;
                                }
                            }

                            if (Meal_ != null)
                            {
                                xmlTemp = xmlDoc.CreateElement("iAdults");
                                txtNode = xmlDoc.CreateTextNode(Meal_.iAdults.ToString());
                                xmlTemp.AppendChild(txtNode);
                                xmlMeals.AppendChild(xmlTemp);
                                xmlTemp = xmlDoc.CreateElement("iChilds");
                                txtNode = xmlDoc.CreateTextNode(Meal_.iChilds.ToString());
                                xmlTemp.AppendChild(txtNode);
                                xmlMeals.AppendChild(xmlTemp);

                                xmlTemp = xmlDoc.CreateElement("iInfants");
                                txtNode = xmlDoc.CreateTextNode(Meal_.iInfants.ToString());
                                xmlTemp.AppendChild(txtNode);
                                xmlMeals.AppendChild(xmlTemp);
                                //we check here if we need to show this line in the event tab
                                if (Meal_.iAdults > 0 || Meal_.iChilds > 0)
                                {
                                    bOk = true;
                                }

                                xmlTemp = xmlDoc.CreateElement("sRemark");
                                txtNode = xmlDoc.CreateTextNode(Meal_.sRemark);
                                xmlTemp.AppendChild(txtNode);
                                xmlMeals.AppendChild(xmlTemp);

                                xmlTemp = xmlDoc.CreateElement("iRemarkLength");
                                txtNode = xmlDoc.CreateTextNode(Meal_.sRemark.Length.ToString());
                                xmlTemp.AppendChild(txtNode);
                                xmlMeals.AppendChild(xmlTemp);

                                aMealsAdults.SetValue((Convert.ToInt32(aMealsAdults.GetValue(iCol)) + Meal_.iAdults), iCol);
                                aMealsChilds.SetValue((Convert.ToInt32(aMealsChilds.GetValue(iCol)) + Meal_.iChilds), iCol);
                                aMealsInfants.SetValue((Convert.ToInt32(aMealsInfants.GetValue(iCol)) + Meal_.iInfants), iCol);
                                aTotalMealsAdults.SetValue((Convert.ToInt32(aTotalMealsAdults.GetValue(iCol)) + Meal_.iAdults), iCol);
                                aTotalMealsChilds.SetValue((Convert.ToInt32(aTotalMealsChilds.GetValue(iCol)) + Meal_.iChilds), iCol);
                                aTotalMealsInfants.SetValue((Convert.ToInt32(aTotalMealsInfants.GetValue(iCol)) + Meal_.iInfants), iCol);
                            }
                        }
                        // bHasPersons is 1 when any column of the room has adults or children,
                        // letting the consumer hide empty rooms.
                        xmlTemp = xmlDoc.CreateElement("bHasPersons");
                        txtNode = xmlDoc.CreateTextNode(bOk ? "1" : "0");
                        xmlTemp.AppendChild(txtNode);
                        xmlRooms.AppendChild(xmlTemp);

                        // The order's kitchen remark is added to the date's Remarks only for rooms
                        // with persons.
                        if (sRemark.Length > 0 & bOk)
                        {
                            WriteKitchenRemark_To_Xml(oKitchenRemarks[Line.iOrderId], dtDate, xmlDoc, xmlRemarks);
                        }
                    }
                    // Date total with served adults, children and infants; iPersons again excludes
                    // infants.
                    xmlTotal = xmlDoc.CreateElement("Total");
                    xmlDate.AppendChild(xmlTotal);
                    for (j = 0; j < aMealsAdults.Length; j++)
                    {
                        xmlTemp = xmlDoc.CreateElement("Meal");
                        xmlTotal.AppendChild(xmlTemp);

                        xmlElementMeals = xmlDoc.CreateElement("iPersons");
                        txtNode = xmlDoc.CreateTextNode((Convert.ToInt32(aMealsAdults.GetValue(j)) + Convert.ToInt32(aMealsChilds.GetValue(j))).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iAdults");
                        txtNode = xmlDoc.CreateTextNode(aMealsAdults.GetValue(j).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iChilds");
                        txtNode = xmlDoc.CreateTextNode(aMealsChilds.GetValue(j).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iInfants");
                        txtNode = xmlDoc.CreateTextNode(aMealsInfants.GetValue(j).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);
                    }
                }
                //create the total for the report
                xmlTotal = xmlDoc.CreateElement("Total");
                xmlMealsRpt.AppendChild(xmlTotal);
                for (j = 0; j < aTotalMealsAdults.Length; j++)
                {
                    xmlTemp = xmlDoc.CreateElement("Meal");
                    xmlTotal.AppendChild(xmlTemp);

                    xmlElementMeals = xmlDoc.CreateElement("iPersons");
                    txtNode = xmlDoc.CreateTextNode((Convert.ToInt32(aTotalMealsAdults.GetValue(j)) + Convert.ToInt32(aTotalMealsChilds.GetValue(j))).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iAdults");
                    txtNode = xmlDoc.CreateTextNode(aTotalMealsAdults.GetValue(j).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iChilds");
                    txtNode = xmlDoc.CreateTextNode(aTotalMealsChilds.GetValue(j).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iInfants");
                    txtNode = xmlDoc.CreateTextNode(aTotalMealsInfants.GetValue(j).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);
                }
            }
            else if (_eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
            {
                // Same layout as ByRoom, but every column is read from the date's own node,
                // because the single meal needs no next-day lookup.
                i = 0;
                iMealIndex = 0;
                for (dtDate = _dtStart; dtDate < _dtEnd; dtDate = dtDate.AddDays(1))
                {
                    for (j = 0; j < aMealsAdults.Length; j++)
                    {
                        aMealsAdults.SetValue(0, j);
                        aMealsChilds.SetValue(0, j);
                        aMealsInfants.SetValue(0, j);
                    }
                    xmlDate = xmlDoc.CreateElement("DayDevide");
                    xmlMealsRpt.AppendChild(xmlDate);

                    DateNode = (CDinningRoomRpt_DateNode)aDates.GetValue(iMealIndex++);
                    DateNodeNext = null;
                    //write all remarks if exists
                    xmlRemarks = xmlDoc.CreateElement("Remarks");
                    xmlDate.AppendChild(xmlRemarks);

                    xmlTemp = xmlDoc.CreateElement("iLinesCount");
                    txtNode = xmlDoc.CreateTextNode((1).ToString());
                    xmlTemp.AppendChild(txtNode);
                    xmlRemarks.AppendChild(xmlTemp);

                    //write all calculated lines
                    xmlTemp = xmlDoc.CreateElement("dtDate");
                    txtNode = xmlDoc.CreateTextNode(DateNode.dtDate.ToShortDateString());
                    xmlTemp.AppendChild(txtNode);
                    xmlDate.AppendChild(xmlTemp);

                    xmlTemp = xmlDoc.CreateElement("sDayWeek");
                    txtNode = xmlDoc.CreateTextNode(CMisc.sDayOfWeek((int)DateNode.dtDate.DayOfWeek, eLang));
                    xmlTemp.AppendChild(txtNode);
                    xmlDate.AppendChild(xmlTemp);

                    // DateNodeNext is null here, so for a date without lines reading its Count
                    // throws; the exception is caught, iRowsCount stays 0 and the date gets no
                    // rooms.
                    iRowsCount = DateNode.lstValues.Count;
                    if (iRowsCount == 0)
                    {
                        try
                        {
                            iRowsCount = DateNodeNext.lstValues.Count;
                        }
                        catch
                        {
                        }
                    }
                    for (j = 0; j < iRowsCount; j++)
                    {
                        bOk = false;
                        xmlRooms = xmlDoc.CreateElement("Room");
                        xmlDate.AppendChild(xmlRooms);
                        Line = null;
                        if (DateNode.lstValues.Count > 0)
                        {
                            Line = DateNode.lstValues[j];
                        }
                        else
                        {
                            Line = null;
                        }
                        xmlTemp = xmlDoc.CreateElement("iSubItemId");
                        txtNode = xmlDoc.CreateTextNode(Line.iSubItemId.ToString());
                        xmlTemp.AppendChild(txtNode);
                        xmlRooms.AppendChild(xmlTemp);

                        xmlTemp = xmlDoc.CreateElement("sRoomType");
                        txtNode = xmlDoc.CreateTextNode(Line.sSubItemName);
                        xmlTemp.AppendChild(txtNode);
                        xmlRooms.AppendChild(xmlTemp);

                        xmlTemp = xmlDoc.CreateElement("iRoomId");
                        txtNode = xmlDoc.CreateTextNode(Line.iRoomId.ToString());
                        xmlTemp.AppendChild(txtNode);
                        xmlRooms.AppendChild(xmlTemp);

                        xmlTemp = xmlDoc.CreateElement("sName");
                        txtNode = xmlDoc.CreateTextNode(Line.sRoomName);
                        xmlTemp.AppendChild(txtNode);
                        xmlRooms.AppendChild(xmlTemp);

                        xmlTemp = xmlDoc.CreateElement("iSort");
                        txtNode = xmlDoc.CreateTextNode(Line.iSort.ToString());
                        xmlTemp.AppendChild(txtNode);
                        xmlRooms.AppendChild(xmlTemp);

                        //write onw line for double click
                        xmlElementMeals = xmlDoc.CreateElement("Day");
                        xmlRooms.AppendChild(xmlElementMeals);

                        // Same per-call kitchen remark cache as the other sections.
                        if (oKitchenRemarks.ContainsKey(Line.iOrderId) == false)
                        {
                            sRemark = GetKitchenRemark(_iItemId, Line.iOrderId);
                            oKitchenRemarks.Add(Line.iOrderId, string.IsNullOrEmpty(sRemark) ? null : new CKitchenRemark(DateNode.dtDate, Line.iOrderId, Line.iOrderId, Line.sClientName, sRemark));
                        }

                        xmlTemp = xmlDoc.CreateElement("iOrderId");
                        txtNode = xmlDoc.CreateTextNode(Line.iOrderId.ToString());
                        xmlTemp.AppendChild(txtNode);
                        xmlElementMeals.AppendChild(xmlTemp);

                        xmlTemp = xmlDoc.CreateElement("sClientName");
                        txtNode = xmlDoc.CreateTextNode(Line.sClientName);
                        xmlTemp.AppendChild(txtNode);
                        xmlElementMeals.AppendChild(xmlTemp);

                        try
                        {
                            sRemark = oKitchenRemarks[Line.iOrderId] != null ? oKitchenRemarks[Line.iOrderId].sRemark : "";
                        }
                        catch
                        {
                            sRemark = "";
                        }
                        xmlTemp = xmlDoc.CreateElement("bHasKitchenRemark");
                        txtNode = xmlDoc.CreateTextNode((sRemark.Length > 0) ? "1" : "0");
                        xmlTemp.AppendChild(txtNode);
                        xmlElementMeals.AppendChild(xmlTemp);

                        xmlElementMeals = xmlDoc.CreateElement("Meals");
                        xmlRooms.AppendChild(xmlElementMeals);
                        //now we want to load all the meals
                        for (iCol = 0; iCol < _MealsTyps.lstMealsHeader.Count; iCol++)
                        {
                            xmlMeals = xmlDoc.CreateElement("Meal");
                            xmlElementMeals.AppendChild(xmlMeals);
                            CMealHeader Meal_Type = _MealsTyps.lstMealsHeader[iCol];
                            if (DateNode.lstValues.Count > 0)
                            {
                                Meal_ = DateNode.lstValues[j].aaMeals[iCol];
                            }
                            else
                            {
                                Meal_ = null;
                            }

                            if (Meal_ != null)
                            {
                                xmlTemp = xmlDoc.CreateElement("iAdults");
                                txtNode = xmlDoc.CreateTextNode(Meal_.iAdults.ToString());
                                xmlTemp.AppendChild(txtNode);
                                xmlMeals.AppendChild(xmlTemp);
                                xmlTemp = xmlDoc.CreateElement("iChilds");
                                txtNode = xmlDoc.CreateTextNode(Meal_.iChilds.ToString());
                                xmlTemp.AppendChild(txtNode);
                                xmlMeals.AppendChild(xmlTemp);

                                xmlTemp = xmlDoc.CreateElement("iInfants");
                                txtNode = xmlDoc.CreateTextNode(Meal_.iInfants.ToString());
                                xmlTemp.AppendChild(txtNode);
                                xmlMeals.AppendChild(xmlTemp);
                                //we check here if we need to show this line in the event tab
                                if (Meal_.iAdults > 0 || Meal_.iChilds > 0)
                                {
                                    bOk = true;
                                }

                                xmlTemp = xmlDoc.CreateElement("sRemark");
                                txtNode = xmlDoc.CreateTextNode(Meal_.sRemark);
                                xmlTemp.AppendChild(txtNode);
                                xmlMeals.AppendChild(xmlTemp);

                                xmlTemp = xmlDoc.CreateElement("iRemarkLength");
                                txtNode = xmlDoc.CreateTextNode(Meal_.sRemark.Length.ToString());
                                xmlTemp.AppendChild(txtNode);
                                xmlMeals.AppendChild(xmlTemp);

                                aMealsAdults.SetValue((Convert.ToInt32(aMealsAdults.GetValue(iCol)) + Meal_.iAdults), iCol);
                                aMealsChilds.SetValue((Convert.ToInt32(aMealsChilds.GetValue(iCol)) + Meal_.iChilds), iCol);
                                aMealsInfants.SetValue((Convert.ToInt32(aMealsInfants.GetValue(iCol)) + Meal_.iInfants), iCol);
                                aTotalMealsAdults.SetValue((Convert.ToInt32(aTotalMealsAdults.GetValue(iCol)) + Meal_.iAdults), iCol);
                                aTotalMealsChilds.SetValue((Convert.ToInt32(aTotalMealsChilds.GetValue(iCol)) + Meal_.iChilds), iCol);
                                aTotalMealsInfants.SetValue((Convert.ToInt32(aTotalMealsInfants.GetValue(iCol)) + Meal_.iInfants), iCol);
                            }
                        }
                        xmlTemp = xmlDoc.CreateElement("bHasPersons");
                        txtNode = xmlDoc.CreateTextNode(bOk ? "1" : "0");
                        xmlTemp.AppendChild(txtNode);
                        xmlRooms.AppendChild(xmlTemp);

                        // As in ByRoom, only rooms with persons add the order's kitchen remark to
                        // the date.
                        if (sRemark.Length > 0 & bOk)
                        {
                            WriteKitchenRemark_To_Xml(oKitchenRemarks[Line.iOrderId], dtDate, xmlDoc, xmlRemarks);
                        }
                    }
                    xmlTotal = xmlDoc.CreateElement("Total");
                    xmlDate.AppendChild(xmlTotal);
                    for (j = 0; j < aMealsAdults.Length; j++)
                    {
                        xmlTemp = xmlDoc.CreateElement("Meal");
                        xmlTotal.AppendChild(xmlTemp);

                        xmlElementMeals = xmlDoc.CreateElement("iPersons");
                        txtNode = xmlDoc.CreateTextNode((Convert.ToInt32(aMealsAdults.GetValue(j)) + Convert.ToInt32(aMealsChilds.GetValue(j))).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iAdults");
                        txtNode = xmlDoc.CreateTextNode(aMealsAdults.GetValue(j).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iChilds");
                        txtNode = xmlDoc.CreateTextNode(aMealsChilds.GetValue(j).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);

                        xmlElementMeals = xmlDoc.CreateElement("iInfants");
                        txtNode = xmlDoc.CreateTextNode(aMealsInfants.GetValue(j).ToString());
                        xmlElementMeals.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlElementMeals);
                    }
                }
                //create the total for the report
                xmlTotal = xmlDoc.CreateElement("Total");
                xmlMealsRpt.AppendChild(xmlTotal);
                for (j = 0; j < aTotalMealsAdults.Length; j++)
                {
                    xmlTemp = xmlDoc.CreateElement("Meal");
                    xmlTotal.AppendChild(xmlTemp);

                    xmlElementMeals = xmlDoc.CreateElement("iPersons");
                    txtNode = xmlDoc.CreateTextNode((Convert.ToInt32(aTotalMealsAdults.GetValue(j)) + Convert.ToInt32(aTotalMealsChilds.GetValue(j))).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iAdults");
                    txtNode = xmlDoc.CreateTextNode(aTotalMealsAdults.GetValue(j).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iChilds");
                    txtNode = xmlDoc.CreateTextNode(aTotalMealsChilds.GetValue(j).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);

                    xmlElementMeals = xmlDoc.CreateElement("iInfants");
                    txtNode = xmlDoc.CreateTextNode(aTotalMealsInfants.GetValue(j).ToString());
                    xmlElementMeals.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlElementMeals);
                }

            }

            //now I need to show the remarks
            if (_eGroupBy == eDinningRoomGroupBy_t.ByOrder)
            {
                // Only ByOrder lists kitchen remarks, taken from a separate query over the whole
                // range rather than per order from aDates.
                DataSet ds = _DBInterface.dsKitchenRemarks(_iItemId, _dtStart, _dtEnd);

                xmlRemarks = xmlDoc.CreateElement("Remarks");
                xmlMealsRpt.AppendChild(xmlRemarks);

                xmlTemp = xmlDoc.CreateElement("iLinesCount");
                // iLinesCount holds the number of remark rows returned for the range.
                txtNode = xmlDoc.CreateTextNode(ds.Tables[0].Rows.Count.ToString());
                xmlTemp.AppendChild(txtNode);
                xmlRemarks.AppendChild(xmlTemp);

                for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    DataRow row = ds.Tables[0].Rows[i];
                    xmlRoomView = xmlDoc.CreateElement("Remark");
                    xmlRemarks.AppendChild(xmlRoomView);
                    DateTime dt1 = Convert.ToDateTime(row["dtStart"]);
                    DateTime dt2 = Convert.ToDateTime(row["dtEnd"]);
                    xmlTemp = xmlDoc.CreateElement("dtDate");
                    // A one-day remark shows one date; otherwise it shows the start and the day
                    // after dtEnd. Example: dtEnd one day after dtStart prints a range ending two
                    // days after dtStart.
                    txtNode = xmlDoc.CreateTextNode(dt1.ToShortDateString() + (dt1 == dt2 ? "" : (" - " + dt2.AddDays(1).ToShortDateString())));
                    xmlTemp.AppendChild(txtNode);
                    xmlRoomView.AppendChild(xmlTemp);
                    xmlTemp = xmlDoc.CreateElement("iOrderId");
                    txtNode = xmlDoc.CreateTextNode(row["iOrderId"].ToString());
                    xmlTemp.AppendChild(txtNode);
                    xmlRoomView.AppendChild(xmlTemp);
                    xmlTemp = xmlDoc.CreateElement("iClientId");
                    txtNode = xmlDoc.CreateTextNode(row["iClientId"].ToString());
                    xmlTemp.AppendChild(txtNode);
                    xmlRoomView.AppendChild(xmlTemp);
                    xmlTemp = xmlDoc.CreateElement("sFullName");
                    txtNode = xmlDoc.CreateTextNode(row["sFullName"].ToString());
                    xmlTemp.AppendChild(txtNode);
                    xmlRoomView.AppendChild(xmlTemp);

                    // Each remark line becomes its own sRemark and sLine pair. Only the newline
                    // character splits, so a carriage return before it stays at the end of the
                    // line.
                    string[] lines = row["sRemark"].ToString().Split(Convert.ToChar("\n"));
                    for (k = 0; k < lines.Length; k++)
                    {
                        xmlTemp = xmlDoc.CreateElement("sRemark");
                        xmlRoomView.AppendChild(xmlTemp);
                        xmlLine = xmlDoc.CreateElement("sLine");
                        txtNode = xmlDoc.CreateTextNode(lines[k]);
                        xmlLine.AppendChild(txtNode);
                        xmlTemp.AppendChild(xmlLine);

                    }


                }
            }

            // OuterXml returns the declaration followed by the NewDataSet root.
            return xmlDoc.OuterXml;
        }
        ///////////////////////////////////////////////////
        private void WriteKitchenRemark_To_Xml(CKitchenRemark KitchenRemark, DateTime dtDate, System.Xml.XmlDocument xmlDoc, System.Xml.XmlElement KitchenRemarksNode)
        {
            // Writes each order's remark at most once per date: a new dtDate clears the list of
            // written order ids. Callers pass only cache entries whose remark is non-empty, so
            // KitchenRemark is not null here.
            if (_dtLast_WriteKitchenRemark != dtDate)
            {
                _lstOrderIds_WriteKitchenRemark.Clear();
                _dtLast_WriteKitchenRemark = dtDate;
            }
            if (_lstOrderIds_WriteKitchenRemark.Contains(KitchenRemark.iOrderId) == false)
            {
                // The order id is recorded before writing, so later rooms of the same order on
                // this date skip the remark.
                _lstOrderIds_WriteKitchenRemark.Add(KitchenRemark.iOrderId);

                System.Xml.XmlElement xmlTemp, xmlTemp_Remark, xmlLine;
                System.Xml.XmlText txtNode;

                xmlTemp_Remark = xmlDoc.CreateElement("Remark");
                KitchenRemarksNode.AppendChild(xmlTemp_Remark);

                xmlTemp = xmlDoc.CreateElement("dtDate");
                // Prints the remark's own date, set when its order was first met, which can be
                // earlier than the dtDate passed in.
                txtNode = xmlDoc.CreateTextNode(KitchenRemark.dtDate.ToShortDateString());
                xmlTemp.AppendChild(txtNode);
                xmlTemp_Remark.AppendChild(xmlTemp);

                xmlTemp = xmlDoc.CreateElement("iOrderId");
                txtNode = xmlDoc.CreateTextNode(KitchenRemark.iOrderId.ToString());
                xmlTemp.AppendChild(txtNode);
                xmlTemp_Remark.AppendChild(xmlTemp);

                // The client id printed is whatever the CKitchenRemark holds; the callers here
                // build it with the order id in both id positions.
                xmlTemp = xmlDoc.CreateElement("iClientId");
                txtNode = xmlDoc.CreateTextNode(KitchenRemark.iClientId.ToString());
                xmlTemp.AppendChild(txtNode);
                xmlTemp_Remark.AppendChild(xmlTemp);

                xmlTemp = xmlDoc.CreateElement("sFullName");
                txtNode = xmlDoc.CreateTextNode(KitchenRemark.sFullName);
                xmlTemp.AppendChild(txtNode);
                xmlTemp_Remark.AppendChild(xmlTemp);

                // Splits on the newline character only, like the ByOrder remark list.
                string[] lines = KitchenRemark.sRemark.Split(Convert.ToChar("\n"));
                for (int k = 0; k < lines.Length; k++)
                {
                    xmlTemp = xmlDoc.CreateElement("sRemark");
                    xmlTemp_Remark.AppendChild(xmlTemp);
                    xmlLine = xmlDoc.CreateElement("sLine");
                    txtNode = xmlDoc.CreateTextNode(lines[k]);
                    xmlLine.AppendChild(txtNode);
                    xmlTemp.AppendChild(xmlLine);
                }
            }
        }
        ///////////////////////////////////////////////////
        private string GetKitchenRemark(short iItemId, int iOrderId)
        {
            try
            {
                // Loads the remark stored for the order as a HotelOrder text reference. Any
                // exception gives an empty string; callers test the result with
                // string.IsNullOrEmpty.
                CtblRemarkLine RemarkLine = new CtblRemarkLine(_DBInterface);
                RemarkLine.iItemId = iItemId;
                RemarkLine.etblTextRefType = etblTextRefType_t.HotelOrder;
                RemarkLine.iRefId = iOrderId;
                RemarkLine.LoadFromDB();
                return RemarkLine.sRemark;
            }
            catch
            {
            }
            return "";
        }

        private void SetSubItemName(ref CDinningRoomRpt2_Line Line)
        {
            bool bOk = false;
            // Both tables are loaded on the first call and reused for the rest of the instance's
            // life, so sub items or rooms added afterwards are not seen.
            if (_dsSubItems == null)
            {
                _dsSubItems = _DBInterface.dsSubItems(_iItemId, 0);
            }
            if (_dsRoomNames == null)
            {
                _dsRoomNames = _DBInterface.dsRooms(_iItemId);
            }

            // The first sub item row with the line's iSubItemId supplies the type name; with no
            // match sSubItemName is left unchanged.
            for (int i = 0; bOk == false && i < _dsSubItems.Tables[0].Rows.Count; i++)
            {
                if (Line.iSubItemId == Convert.ToInt32(_dsSubItems.Tables[0].Rows[i]["iSubItemId"]))
                {
                    bOk = true;
                    Line.sSubItemName = _dsSubItems.Tables[0].Rows[i]["sName"].ToString();
                }
            }

            bOk = false;
            // A line with a room gets the room's name and sort from the row with that iRoomId. A
            // line without a room (iRoomId 0 or less) only gets iSort from the first room of its
            // sub item, and sRoomName stays unchanged.
            if (Line.iRoomId > 0)
            {
                for (int i = 0; bOk == false && i < _dsRoomNames.Tables[0].Rows.Count; i++)
                {
                    if (Line.iRoomId == Convert.ToInt32(_dsRoomNames.Tables[0].Rows[i]["iRoomId"]))
                    {
                        bOk = true;
                        Line.sRoomName = _dsRoomNames.Tables[0].Rows[i]["sRoomName"].ToString();
                        Line.iSort = Convert.ToInt16(_dsRoomNames.Tables[0].Rows[i]["iSort"]);
                    }
                }
            }
            else
            {
                for (int i = 0; bOk == false && i < _dsRoomNames.Tables[0].Rows.Count; i++)
                {
                    if (Line.iSubItemId == Convert.ToInt32(_dsRoomNames.Tables[0].Rows[i]["iSubItemId"]))
                    {
                        bOk = true;
                        Line.iSort = Convert.ToInt16(_dsRoomNames.Tables[0].Rows[i]["iSort"]);
                    }
                }
            }
        }
    }
}
