/*
 * Manages the activity bookings attached to one item and adds line. ClstActivities holds the lines
 * and loads, saves, checks and serializes them; CActivityLine is a single booking of an activity
 * for a time range and quantity. CActivitiesMgr.bVacancy checks one line against capacity,
 * treatment, worker and schedule rules in a fixed order and reports a numeric code through
 * iResult. Before a list is checked, GetLstActivities_GroupBy cuts its lines into time slots per
 * activity, kept in the sorted CdtLinkedList where same-time quantities add up, and merges them
 * back into contiguous lines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EZCommon;

namespace GalvaRix
{
    /// <summary>
    /// List of activity lines for one iItemId and iAddsLineId; every method casts the items in lst
    /// to CActivityLine.
    /// </summary>
    public class ClstActivities : BClstActivities
    {

        #region Constructors...
        public ClstActivities(BCDBInterface a_DBInterface)
        {
            this._DBInterface   = a_DBInterface;
            
            lst = new List<BCActivityLine>();
        }
        #endregion
       #region Public Methods...
        override public bool InsUpd()
        {
            try
            {
                // Each line is stamped with this list's database interface and ids before saving,
                // so lines built elsewhere take them on here.
                for (int i = 0; i < lst.Count; i++)
                {
                    CActivityLine act = (CActivityLine)lst[i];
                    act.DBInterface = this._DBInterface;
                    act.iItemId = this.iItemId;
                    act.iAddsLineId = this.iAddsLineId;
                    // The first line gets index -1 and the rest get their position, so three lines
                    // get -1, 1 and 2 and index 0 is never used.
                    act.iIndex = ((i == 0)?Convert.ToInt16(-1):Convert.ToInt16(i));
                    // Passes this list's own adds line id as the one to ignore, so its existing
                    // bookings are not counted against it. The returned action is not checked, so
                    // a line refused for lack of vacancy is skipped and InsUpd still returns true;
                    // an exception ends the loop with false after the earlier lines were already
                    // sent.
                    act.InsUpdActivity(this.iAddsLineId);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        override public bool LoadFromDB(short a_iItemId, int a_iAddsLineId)
        {
            try
            {
                this.iItemId = a_iItemId;
                iAddsLineId = a_iAddsLineId;

                // Cleared first, so a failure partway leaves only the lines read so far, and the
                // method returns false.
                this.lst.Clear();

                CActivityLine item;
                // The rows supply only each line's index; every line is then loaded by that index.
                DataSet ds = _DBInterface.dsActivities_ByAddsLine(iItemId, iAddsLineId);
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    item = new CActivityLine(_DBInterface);
                    short iIndex = Convert.ToInt16(ds.Tables[0].Rows[i]["iIndex"]);
                    item.LoadFromDB(_DBInterface, iItemId, iAddsLineId, iIndex);
                    item.iIndex = iIndex;
                    this.lst.Add(item);
                }
                    
                return true;
            }
            catch
            {
                return false;
            }
        }

        override public bool bVacancy(out int iResult)
        {
            // Starts at 3, so an empty grouped list returns true with code 3; otherwise the code
            // comes from the last line checked.
            iResult = 3;

            bool bResult = true;
            // Checks the merged slots rather than the raw lines, so two lines on the same activity
            // and time are counted together; an exception while grouping is not caught here.
            ClstActivities GroupBylstActivities = CActivitiesMgr.GetLstActivities_GroupBy(_DBInterface, this);
            try
            {
                // Stops at the first grouped line that fails; the grouped lines take this list's
                // ids and use the check that ignores no adds line.
                for (int i = 0; bResult && i < GroupBylstActivities.lst.Count; i++)
                {
                    CActivityLine LocAct = (CActivityLine)GroupBylstActivities.lst[i];
                    LocAct.iItemId = this.iItemId;
                    LocAct.iAddsLineId = this.iAddsLineId;

                    bResult = LocAct.bVacancy(out iResult);
                }
            }
            catch
            {
                return false;
            }
            
            return bResult;
        }

        public override string ToString()
        {
            int iNum = 0;
            string sRes = (this.iItemId).ToString() + "%" + (this.iAddsLineId).ToString() + "%"
                + (this.iExtraId).ToString() + "%";
            for (int i = 0; lst != null && i < lst.Count; i++)
            {
                CActivityLine LocAct = (CActivityLine)lst[i];
                if (i > 0)
                {
                    sRes += "^";
                }
                iNum++;
                sRes += LocAct.ToString();
            }
            return sRes;
        }
        /// <summary>
        /// Reverses ToString by splitting the whole text on '%' and taking the fourth part as the
        /// lines, so line strings must contain no '%' or '^'; "3%120%0%" has an empty fourth part
        /// and yields no lines. Any exception returns false, and fields already read keep their new
        /// values.
        /// </summary>
        public override bool FromString(string sLstActivities)
        {
            try
            {
                char cDevide = Convert.ToChar("%");
                string[] vsLine = sLstActivities.Split(cDevide);
                iItemId = Convert.ToInt16(vsLine[0]);
                iAddsLineId = Convert.ToInt32(vsLine[1]);
                iExtraId = Convert.ToInt16(vsLine[2]);
                string sResources = vsLine[3];

                if (lst == null)
                {
                    lst = new List<BCActivityLine>();
                }
                else
                {
                    lst.Clear();
                }
                if (sResources.Length > 0)
                {
                    cDevide = Convert.ToChar("^");
                    vsLine = sResources.Split(cDevide);

                    for (Int32 i = 0; i < vsLine.Length; i++)
                    {
                        // Parsed lines get this list's database interface, not one taken from the
                        // text.
                        CActivityLine objActLine = new CActivityLine(_DBInterface);
                        objActLine.FromString(vsLine[i]);
                        lst.Add(objActLine);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }

    /// <summary>
    /// One activity booking: which activity, when, how many, and optionally a treatment and a
    /// worker; saving always passes the vacancy check first.
    /// </summary>
    public class CActivityLine : BCActivityLine
    {
        #region Constructors...
        public CActivityLine(BCDBInterface a_DBInterface)
        {
            this._DBInterface = a_DBInterface;
        }
        #endregion

        #region Public Methods...
        public override bool bVacancy(out int iResult)
        {
            return CActivitiesMgr.bVacancy(this._DBInterface, this.iItemId, this, out iResult);
        }

        public override bool bVacancy(out int iResult, int iIgnore_AddsLineId)
        {
            return CActivitiesMgr.bVacancy(this._DBInterface, this.iItemId, this, out iResult, iIgnore_AddsLineId);
        }
        /// <summary>
        /// Form that ignores no adds line, so all existing bookings count in the vacancy check.
        /// </summary>
        public override Int32 InsUpdActivity()
        {
            Int32 iOrderLineAction = 0;
            return InsUpdActivity(iOrderLineAction);
        }

        /// <summary>
        /// Returns 0 without writing when the vacancy check fails; otherwise it returns the value
        /// from the database insert or update.
        /// </summary>
        public override Int32 InsUpdActivity(Int32 iIgnore_AddsLineId)
        {
            Int32 iOrderLineAction = 0;

            int iResult;
            if (bVacancy(out iResult, iIgnore_AddsLineId))
            {

                iOrderLineAction = _DBInterface.InsUpdActivity
                    (iItemId, iAddsLineId, iIndex, iActivityItemId, iActivityId,
                        dtStart, dtEnd, iQty, iTreatId, iWorkerId, sRemark, sGuestName);
            }
            return iOrderLineAction;
        }

        public override bool UpdActivity_RoomStatus()
        {
            return _DBInterface.UpdActivity_RoomStatus(iItemId, iAddsLineId, iIndex, iRoomStatus);
        }

        /// <summary>
        /// No matching row returns false and leaves the object unchanged. Activity ids, start and
        /// end are required: if one is absent or null, the outer catch returns false, though fields
        /// assigned before it keep their new values. Treatment, worker, remark, guest name,
        /// quantity and reservation line fall back to 0, empty text, 1 or 0 when their column is
        /// absent or null.
        /// </summary>
        public override bool LoadFromDB(short a_iItemId, int a_iAddsLineId, short a_iIndex)
        {
            bool bRes = false;

            try
            {
                DataSet ds = _DBInterface.dsActivities_ByAddsLine(a_iItemId, a_iAddsLineId, a_iIndex);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataRow row = ds.Tables[0].Rows[0];
                    this.iItemId = a_iItemId;
                    this.iAddsLineId = a_iAddsLineId;
                    this.iActivityItemId = Convert.ToInt16(row["iActivityItemId"]);
                    this.iActivityId = Convert.ToInt16(row["iActivityId"]);

                    try
                    {
                        iTreatId = Convert.ToInt32(row["iTreatId"]);
                    }
                    catch
                    {
                        iTreatId = 0;
                    }

                    try
                    {
                        iWorkerId = Convert.ToInt16(row["iWorkerId"]);
                    }
                    catch
                    {
                        iWorkerId = 0;
                    }

                    try
                    {
                        sRemark = row["sRemark"].ToString();
                    }
                    catch
                    {
                        sRemark = "";
                    }

                    try
                    {
                        sGuestName = row["sGuestName"].ToString();
                    }
                    catch
                    {
                        sGuestName = "";
                    }


                    this.iIndex = a_iIndex;

                    try
                    {
                        this.iQty = Convert.ToInt16(row["iQty"]);
                    }
                    catch
                    {
                        this.iQty = 1;
                    }
                    this.dtStart = Convert.ToDateTime(row["dtStart"]);
                    this.dtEnd = Convert.ToDateTime(row["dtEnd"]);

                    try
                    {
                        iReservationsLineId = Convert.ToInt32(row["iReservationLineId"]);
                    }
                    catch
                    {
                        iReservationsLineId = 0;
                    }
                    bRes = true;
                }

            }
            catch
            {
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// The new worker stays in memory even if the save is refused for lack of vacancy, in which
        /// case 0 is returned.
        /// </summary>
        public override int ChangeWorkerId(short iNewWorkerId)
        {
            this.iWorkerId = iNewWorkerId;

            int iAction = this.InsUpdActivity();

            return iAction;
        }
        #endregion
    }

    /// <summary>
    /// Stateless helpers for vacancy checks and for merging activity lines into time slots.
    /// </summary>
    public static class CActivitiesMgr
    {
        public static bool bVacancy(BCDBInterface _DBInterface, short iItemId, CActivityLine Activity, out int iResult)
        {
            return CActivitiesMgr.bVacancy(_DBInterface, iItemId, Activity, out iResult, 0); ;
        }
        /// <summary>
        /// Runs the checks in order, each one only while all earlier ones passed, and leaves a code
        /// in iResult: 9 when the line has no activity item, activity or quantity and is accepted
        /// unchecked, 0 when all checks pass, 2 when the quantity alone exceeds the activity's
        /// capacity, 1 when existing bookings leave no room, 3 when the worker does not match the
        /// treatment, and 4 when the worker is busy or not scheduled.
        /// </summary>
        public static bool bVacancy(BCDBInterface _DBInterface, short iItemId, CActivityLine Activity, out int iResult, int iIgnore_AddsLineId)
        {
            iResult = 9;

            if (Activity.iActivityItemId == 0 || Activity.iActivityId == 0 || Activity.iQty == 0)
                return true;

            iResult = 0;
            bool bRes = true;
            // Capacity is checked only for positive activity ids; -1 and other negative ids go
            // straight to the worker checks.
            if (Activity.iActivityId > 0)
            {
                if (bRes && Activity.iActivityId > 0)
                {
                    Int16 iQty = Convert.ToInt16(_DBInterface.iActvQty(Activity.iActivityItemId, Activity.iActivityId));

                    DateTime dtLoc = Activity.dtStart;
                    // Steps from dtStart in iActvInterval-minute slots while the slot start is
                    // before dtEnd, so 10:00 to 11:30 with interval 60 checks 10:00 and 11:00, and
                    // iActvInterval must be positive for the loop to end. E.g. capacity 10, 7
                    // already booked and quantity 4 gives 11 > 10, which fails with code 1.
                    while (bRes && dtLoc < Activity.dtEnd)
                    {
                        int iExists = _DBInterface.iActvVacancyCheck(iItemId, Activity.iActivityItemId,
                            Activity.iActivityId, Activity.iAddsLineId, iIgnore_AddsLineId, dtLoc);
                        bRes = iExists + Activity.iQty <= iQty;
                        if (Activity.iQty > iQty)
                        {
                            iResult = 2;
                        }
                        dtLoc = dtLoc.AddMinutes(Activity.iActvInterval);
                    }
                    if (!bRes && iResult == 0)
                    {
                        iResult = 1;
                    }
                }

            }
            Int32 iCount;

            // With both a treatment and a worker, exactly one matching service-worker row is
            // accepted; a count of 0 or more than 1 gives code 3.
            if (bRes && Activity.iTreatId > 0 && Activity.iWorkerId > 0)
            {
                iCount = _DBInterface.iServiceWorkersCount_ByTreat(Activity.iActivityItemId, Activity.iWorkerId, Activity.iTreatId);
                bRes = iCount == 1;

                if (!bRes)
                {
                    iResult = 3;
                }
            }

            // Any row returned for a slot means the worker already has a booking then; a result
            // with no tables counts as free.
            if (bRes && Activity.iWorkerId > 0)
            {
                DateTime dtLoc = Activity.dtStart;
                while (bRes && dtLoc < Activity.dtEnd)
                {
                    DataSet ds = _DBInterface.dsActivityTiming_WorkerVacancy(Activity.iActivityItemId,
                        Activity.iAddsLineId, iIgnore_AddsLineId, Activity.iIndex, Activity.iWorkerId, dtLoc);
                    int iCount_1Act = 0;
                    try
                    {
                        iCount_1Act = ds.Tables[0].Rows.Count;
                    }
                    catch
                    {

                    }
                    bRes = iCount_1Act == 0;
                    if (!bRes)
                    {
                        iResult = 4;
                    }
                    dtLoc = dtLoc.AddMinutes(Activity.iActvInterval);
                }
            }

            if (bRes && Activity.iWorkerId > 0)
            {
                // The parameter must equal "True", the text of true.ToString(), exactly; any other
                // spelling turns the scheduler check off.
                bool bUseWorkersScheduler = _DBInterface.GetParam(iItemId, "bUseWorkersScheduler") == true.ToString();

                // Only starts earlier than one year from today are checked against the scheduler;
                // the worker needs at least one schedule row in the range, or the result is code
                // 4.
                if (bUseWorkersScheduler && Activity.dtStart < DateTime.Today.AddYears(1))
                {
                    DataSet ds = _DBInterface.dsWorkersScheduler_byRange(Activity.iActivityItemId, Activity.iWorkerId, Activity.dtStart, Activity.dtEnd);

                    int iCount_1Act = 0;
                    try
                    {
                        iCount_1Act = ds.Tables[0].Rows.Count;
                    }
                    catch
                    {

                    }

                    if (iCount_1Act == 0)
                    {
                        bRes = false;
                    }

                    if (!bRes)
                    {
                        iResult = 4;
                    }
                }

            }

            return bRes;
        }

        /// <summary>
        /// Two passes. First, every usable line (activity item &gt; 0, activity id &gt; 0 or -1,
        /// quantity &gt; 0, end after start) is cut into interval slots and pushed into a sorted
        /// list per activity item and activity, where slots at the same time add up. Then each list
        /// is popped in time order, and consecutive slots with equal quantity become one line. E.g.
        /// with interval 60, 10:00–12:00 qty 2 plus 11:00–13:00 qty 1 give 10–11 qty 2, 11–12 qty 3
        /// and 12–13 qty 1. The result lines carry only activity ids, quantity, start and end.
        /// </summary>
        public static ClstActivities GetLstActivities_GroupBy(BCDBInterface a_DBInterface, BClstActivities lstActivities)
        {
            ClstActivities GroupByClstActivities = new ClstActivities(a_DBInterface);


            CActv_dtLinkedList ActvRoot = new CActv_dtLinkedList();

            System.Collections.ArrayList lstActv_dtLinkedLists = new System.Collections.ArrayList();


            // Ends up holding the interval of the last input line, skipped lines included, and
            // that one value sets the end of every merged slot.
            int iActvInterval = 60;

            for (int iIdx = 0; iIdx < lstActivities.lst.Count; iIdx++)
            {
                CActivityLine LocAct = (CActivityLine)lstActivities.lst[iIdx];
                iActvInterval = LocAct.iActvInterval;
                if (LocAct.iActivityItemId > 0)
                {
                    if (LocAct.iActivityId > 0 || LocAct.iActivityId == -1)
                    {
                        if (LocAct.iQty > 0)
                        {
                            if (LocAct.dtEnd > LocAct.dtStart)
                            {
                                int iFoundIdx = -1;
                                // Linear search for an existing slot list with the same activity
                                // id and activity item id.
                                for (int iLoc = 0; iFoundIdx < 0 && iLoc < lstActv_dtLinkedLists.Count; iLoc++)
                                {
                                    if (LocAct.iActivityId == ((CActv_dtLinkedList)lstActv_dtLinkedLists[iLoc]).iActivityId &&
                                        LocAct.iActivityItemId == ((CActv_dtLinkedList)lstActv_dtLinkedLists[iLoc]).iActivityItemId)
                                    {
                                        iFoundIdx = iLoc;
                                    }
                                }

                                if (iFoundIdx < 0)
                                {
                                    // CUURENT ADDED
                                    ActvRoot = new CActv_dtLinkedList();

                                    ActvRoot.iActivityId = LocAct.iActivityId;
                                    ActvRoot.iActivityItemId = LocAct.iActivityItemId;
                                    ActvRoot.lstLinkedDates = new CdtLinkedList();
                                    lstActv_dtLinkedLists.Add(ActvRoot);
                                    iFoundIdx = lstActv_dtLinkedLists.Count - 1;
                                }
                                DateTime dtLoc = LocAct.dtStart;


                                while (dtLoc < LocAct.dtEnd)
                                {
                                    ActvRoot = (CActv_dtLinkedList)lstActv_dtLinkedLists[iFoundIdx];
                                    CdtNode Node = new CdtNode();
                                    Node.dt = dtLoc;
                                    Node.iQty = LocAct.iQty;
                                    ActvRoot.lstLinkedDates.Push(Node);

                                    dtLoc = dtLoc.AddMinutes(LocAct.iActvInterval);
                                }
                            }
                        }
                    }
                }
            }
            
            for (int iIdx = 0; iIdx < lstActv_dtLinkedLists.Count; iIdx++)
            {
                Int16 iQty = 0;
                CActivityLine act = null;

                CdtLinkedList lstdt = ((CActv_dtLinkedList)lstActv_dtLinkedLists[iIdx]).lstLinkedDates;

                CdtNode Node = lstdt.Pop();
                while (Node != null)
                {
                    if (act == null)
                    {
                        iQty = Node.iQty;
                        act = new CActivityLine(a_DBInterface);

                        act.iActivityId = act.iActivityId = ((CActv_dtLinkedList)lstActv_dtLinkedLists[iIdx]).iActivityId;
                        act.iActivityItemId = act.iActivityItemId = ((CActv_dtLinkedList)lstActv_dtLinkedLists[iIdx]).iActivityItemId;
                        act.iQty = iQty;

                        act.dtStart = Node.dt;
                        act.dtEnd = act.dtStart.AddMinutes(iActvInterval);
                    }
                    else
                    {
                        // A new line starts when the next slot begins after the current end,
                        // leaving a gap, or when it has a different quantity; otherwise the
                        // current line is extended to cover that slot.
                        if ((act != null && Node != null && act.dtEnd < Node.dt) || iQty != Node.iQty)
                        {
                            GroupByClstActivities.lst.Add(act);
                            act = null;

                            iQty = Node.iQty;
                            act = new CActivityLine(a_DBInterface);
                            act.iActivityId = ((CActv_dtLinkedList)lstActv_dtLinkedLists[iIdx]).iActivityId;
                            act.iActivityItemId = ((CActv_dtLinkedList)lstActv_dtLinkedLists[iIdx]).iActivityItemId;
                            act.iQty = iQty;
                            act.dtStart = Node.dt;
                            act.dtEnd = Node.dt.AddMinutes(iActvInterval);
                        }
                        else
                        {
                            act.dtEnd = Node.dt.AddMinutes(iActvInterval);
                        }
                    }
                    Node = lstdt.Pop();
                }
                // Adds the last open line of this activity before moving to the next activity.
                if (act != null)
                {
                    GroupByClstActivities.lst.Add(act);
                    act = null;
                }
            }

            return GroupByClstActivities;
        }
    }

    /// <summary>
    /// One time slot: its start, the quantity booked in it and the link to the next later slot.
    /// </summary>
    public class CdtNode
    {
        public DateTime dt;
        public Int16 iQty;
        public CdtNode Next;
    }


    /// <summary>
    /// Singly linked list kept in ascending dt order with at most one node per dt; Pop returns the
    /// nodes from the earliest onward.
    /// </summary>
    public class CdtLinkedList
    {
        private CdtNode _StartNode;

        public void Clear()
        {
            _StartNode = null;
        }
        /// <summary>
        /// Ordered insert: walks to the first node not earlier than Node, then appends at the end,
        /// inserts before that node, or adds Node's quantity into a node with the same dt and drops
        /// Node. A node appended at the end keeps its own Next, so pushed nodes should be new ones
        /// whose Next is null.
        /// </summary>
        public void Push(CdtNode Node)
        {
            if (_StartNode == null)
            {
                _StartNode = Node;
                return;
            }

            CdtNode Node_Prev = null;
            CdtNode Node_Cur = _StartNode;
            while (Node_Cur != null && Node.dt > Node_Cur.dt)
            {
                Node_Prev = Node_Cur;
                Node_Cur = Node_Cur.Next;
            }

            if (Node_Cur == null)
            {
                Node_Prev.Next = Node;
                return;
            }

            if (Node_Prev == null && Node.dt < Node_Cur.dt)
            {
                Node.Next = Node_Cur;
                _StartNode = Node;
                return;
            }

            if (Node.dt == Node_Cur.dt)
            {
                Node_Cur.iQty += Node.iQty;
                Node = null;
                return;
            }

            if (Node_Prev == null)
            {
                Node.Next = _StartNode;
                _StartNode = Node;
            }
            else
            {
                Node_Prev.Next = Node;
                Node.Next = Node_Cur;
            }
        }
        /// <summary>
        /// Removes and returns the earliest node, or null when the list is empty; the returned
        /// node's Next is not cleared.
        /// </summary>
        public CdtNode Pop()
        {
            CdtNode OldNode = _StartNode;
            if (_StartNode != null)
            {
                _StartNode = _StartNode.Next;
            }

            return OldNode;
        }
    }

    /// <summary>
    /// Slot list for one pair of activity item and activity, used only while grouping.
    /// </summary>
    public class CActv_dtLinkedList
    {
        public Int16 iActivityItemId;
        public Int16 iActivityId;
        public CdtLinkedList lstLinkedDates;
    }
}
