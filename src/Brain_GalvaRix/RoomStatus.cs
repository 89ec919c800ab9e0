/*
 * Applies room status changes to reservation lines after date and room checks. For check-in and
 * check-out, SetRoomStatus reads the line's dates, room and sub item, and rejects changes dated in
 * the future or lacking a room. Only after that does it write the status, reporting the outcome
 * through a GeneralResponse error code and message. SetRoomReceptionStatus handles the two
 * customer-in reception states. It allows the change only for an in-process line inside its stay
 * window and, when the room's current reception record belongs to another line, only if this line
 * starts later. Both methods use the database interface given to the constructor.
 */
using System;
using System.Data;
using EZCommon;

namespace GalvaRix
{
    public class RoomStatus
    {
        private BCDBInterface _DBInterface;

        public RoomStatus(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// The result carries iErr 0 on success; an exception from the database becomes
        /// ActionFailed with the exception message.
        /// </summary>
        public GeneralResponse SetRoomStatus(short iItemId, eOrderLineType_t eOrderType, int iOrderId, short iResLineId, int iReservationLineId, short iRoomStatus, bool bHistory, short iUpdateBy)
        {
            GeneralResponse oResult = new GeneralResponse();
            // These early dates remain when the line is not loaded; for check-out, that old end
            // date always passes the future-date test.
            DateTime dtFirstDate = Convert.ToDateTime("2001-01-01");
            DateTime dtLastDate = Convert.ToDateTime("2001-01-01");
            short iRoomId = 0;
            int iSubItemId = 0;
            
            try
            {
                oResult.iErr = 0;

                // Line data is loaded only for check-in and check-out with a positive line id; a
                // missing row is swallowed and the defaults above remain.
                if ((iRoomStatus == (short)eRoomsStatus_t.CheckedIn_inProgress || iRoomStatus == (short)eRoomsStatus_t.CheckedOut) && iReservationLineId > 0)
                {
                    DataSet ds = _DBInterface.dsResLine(iItemId, iReservationLineId);
                    try
                    {
                        iSubItemId = Convert.ToInt32(ds.Tables[0].Rows[0]["iSubItemId"]);
                        dtFirstDate = Convert.ToDateTime(ds.Tables[0].Rows[0]["dtStart"]);
                        dtLastDate = Convert.ToDateTime(ds.Tables[0].Rows[0]["dtEnd"]);
                        iRoomId = Convert.ToInt16(ds.Tables[0].Rows[0]["iRoomId"]);
                    }
                    catch { }
                }

                switch (iRoomStatus)
                {
                    case (short)eRoomsStatus_t.CheckedIn_inProgress:
                        if (iReservationLineId > 0)
                        {
                            // A line without a room may check in only when its sub item is a dorm
                            // or managed by bed. If the sub item can't be read, both stay false
                            // and NoRoomId is returned.
                            if (iRoomId <= 0)
                            {
                                bool bDorm = false;
                                bool bMngByBed = false;

                                try
                                {
                                    DataSet ds = _DBInterface.dsSubItems(iItemId, iSubItemId);
                                    bDorm = Convert.ToBoolean(ds.Tables[0].Rows[0]["bDorm"]);
                                    bMngByBed = Convert.ToBoolean(ds.Tables[0].Rows[0]["bMngByBed"]);
                                }
                                catch { }


                                if (!(bDorm || bMngByBed))
                                {
                                    oResult.iErr = (int)eErr.NoRoomId;
                                    oResult.sErrMsg = "NoRoomId";
                                }

                            }

                            DateTime dtNow = DateTime.Now;

                            // The date test runs only while oResult.bStatus holds. Start is
                            // compared with the current time, so a start of today at midnight
                            // passes, while a start tomorrow gives Not_CheckIn_FutureDate.
                            if (oResult.bStatus && dtFirstDate > dtNow)
                            {
                                oResult.iErr = (int)eErr.Not_CheckIn_FutureDate;
                                oResult.sErrMsg = "Not_CheckIn_FutureDate";
                            }
                        }
                        break;

                    case (short)eRoomsStatus_t.CheckedOut:
                        // Adding a day to both sides reduces the test to dtLastDate > today's
                        // midnight. An end date of today passes and tomorrow fails; an end
                        // carrying a time later than midnight today also fails.
                        if (dtLastDate.AddDays(1) > DateTime.Today.AddDays(1))
                        {
                            oResult.iErr = (int)eErr.Not_CheckOut_FutureDate;
                            oResult.sErrMsg = "Not_CheckOut_FutureDate";
                        }
                        break;

                }

                // The write happens only while oResult.bStatus holds after the checks above; a
                // false return from the update becomes FailedGen.
                if (oResult.bStatus)
                {
                    if (_DBInterface.UpdReservation_iRoomStatus(iItemId, iReservationLineId, eOrderLineType_t.UNKNOWN, iOrderId, iResLineId, iRoomStatus, bHistory, iUpdateBy) == false)
                    {
                        oResult.iErr = (int)eErr.FailedGen;
                        oResult.sErrMsg = "Action failed!";
                    }
                }
            }
            catch (Exception e)
            {
                oResult.iErr = (int)eErr.ActionFailed;
                oResult.sErrMsg = e.Message;
            }

            return oResult;
        }

        /// <summary>
        /// Returns true without any change for reception states other than the two customer-in
        /// ones. Otherwise it returns the database result, or true when the change is not allowed,
        /// and false on an exception.
        /// </summary>
        public bool SetRoomReceptionStatus(short iItemId, int iReservationsLineId, eRoomReceptionStatus_t eRoomReceptionStatus)
        {
            bool bRes = true;

            try
            {
                short iRoomId = 0;
                short iLineStatus = 0;
                DateTime dtStart = Convert.ToDateTime("2001-01-01");
                DateTime dtEnd = Convert.ToDateTime("2001-01-01");
                bool bTodayEqual_dtEnd = false;
                int iOrderId = 0;
                if (eRoomReceptionStatus == eRoomReceptionStatus_t.RecIn_Customer_Smoke || eRoomReceptionStatus == eRoomReceptionStatus_t.RecIn_Customer_noSmoke)
                {
                    DataSet dsResLine = _DBInterface.dsResLine(iItemId, iReservationsLineId);
                    try
                    {
                        dtStart = Convert.ToDateTime(dsResLine.Tables[0].Rows[0]["dtStart"]);
                        dtEnd = Convert.ToDateTime(dsResLine.Tables[0].Rows[0]["dtEnd"]);
                        iRoomId = Convert.ToInt16(dsResLine.Tables[0].Rows[0]["iRoomId"]);
                        iLineStatus = Convert.ToInt16(dsResLine.Tables[0].Rows[0]["iLineStatus"]);
                        iOrderId = Convert.ToInt32(dsResLine.Tables[0].Rows[0]["iOrderId"]);
                    }
                    catch { }

                    // A start after the end marks the line as ending today; otherwise a
                    // back-to-back tariff on the order header sets the same flag.
                    bTodayEqual_dtEnd = dtStart > dtEnd;
                    eTariffType_t iTariffType = eTariffType_t.General;
                    if (!bTodayEqual_dtEnd)
                    {
                        DataSet dsResHead = _DBInterface.dsResHeader(iItemId, iOrderId, 0);
                        try
                        {
                            iTariffType = (eTariffType_t)Convert.ToInt32(dsResHead.Tables[0].Rows[0]["iTariffType"]);
                        }
                        catch { }
                        bTodayEqual_dtEnd = iTariffType == eTariffType_t.BackToBack;
                    }

                    DateTime dtNow = DateTime.Now;

                    // The change is allowed only for an in-process line that has started, where
                    // either today's date is no later than the day after the end, or the
                    // ending-today flag is set. For example, with start 10th and end 12th, it is
                    // allowed through the 13th and refused on the 14th.
                    bool bCanChangeRecStatus = iLineStatus == (short)eOrderStatus_t.inProcess && ((dtStart <= dtEnd && dtStart <= dtNow && Convert.ToDateTime(dtNow.ToShortDateString()) <= dtEnd.AddDays(1)) || (bTodayEqual_dtEnd == true && dtStart <= dtNow));


                    if (bCanChangeRecStatus)
                    {
                        // The room's current reception record names the line holding it; if that
                        // is this line, the change proceeds.
                        DataView dvResRoom = _DBInterface.dsReceptionStatus(iItemId, iRoomId).Tables[0].DefaultView;
                        int iRoomIdInReservationsLine = 0;
                        try
                        {
                            iRoomIdInReservationsLine = Convert.ToInt32(dvResRoom[0]["iReservationsLineId"]);
                        }
                        catch { }
                        if (iRoomIdInReservationsLine == iReservationsLineId)
                        {
                            bCanChangeRecStatus = true;
                        }
                        else
                        {
                            // Another line holds the room, so the change proceeds only if this
                            // line starts later than that one. If that line's row can't be read,
                            // the flag stays true.
                            DataView dsResLine2 = _DBInterface.dsResLine(iItemId, iRoomIdInReservationsLine).Tables[0].DefaultView;

                            try
                            {
                                DateTime dtStart2 = Convert.ToDateTime(dsResLine2[0]["dtStart"]);
                                DateTime dtEnd2 = Convert.ToDateTime(dsResLine2[0]["dtEnd"]);
                                Convert.ToInt16(dsResLine2[0]["iRoomId"]);
                                Convert.ToInt16(dsResLine2[0]["iLineStatus"]);
                                Convert.ToInt32(dsResLine2[0]["iOrderId"]);

                                bCanChangeRecStatus = dtStart > dtStart2;
                            }
                            catch { }

                        }
                    }
                    if (bCanChangeRecStatus)
                    {
                        // dtNow, taken before the checks, is the time stored with the new
                        // reception state.
                        bRes = _DBInterface.SetRoomReceptionStatus(iItemId, iReservationsLineId, iRoomId, eRoomReceptionStatus, dtNow);
                    }

                }
            }
            catch (Exception e)
            {
                bRes = false;
            }
            return bRes;
        }
    }
}
