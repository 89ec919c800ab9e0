/*
 * Base class for one booked activity line. Derived classes supply the database work: vacancy
 * checks, saving, room status updates, loading and worker changes. This class holds the shared
 * fields and a tilde-separated text form, which ToString writes and FromString reads back in the
 * same field order.
 */
using System;
using System.Globalization;

namespace EZCommon
{
    public abstract class BCActivityLine
    {
        /// <summary>
        /// Minute precision with the invariant culture, so seconds are dropped on a round trip and
        /// the result does not depend on the machine's locale.
        /// </summary>
        private const string sDateFormat = "yyyy-MM-dd HH:mm";

        protected BCDBInterface _DBInterface;
        public short iItemId;
        public int iAddsLineId;
        public short iIndex;
        public short iActivityItemId;
        public short iActivityId;
        public DateTime dtStart;
        public DateTime dtEnd;
        public short iQty;
        public int iTreatId;
        public short iWorkerId;
        public string sRemark = "";
        public string sGuestName = "";
        public int iReservationsLineId;
        public short iRoomStatus;
        public int iActvInterval = 60;

        public BCDBInterface DBInterface
        {
            get { return _DBInterface; }
            set { _DBInterface = value; }
        }

        public abstract bool bVacancy(out int iResult);
        public abstract bool bVacancy(out int iResult, int iIgnore_AddsLineId);
        public abstract Int32 InsUpdActivity();
        public abstract Int32 InsUpdActivity(Int32 iIgnore_AddsLineId);
        public abstract bool UpdActivity_RoomStatus();
        public abstract bool LoadFromDB(short a_iItemId, int a_iAddsLineId, short a_iIndex);
        public abstract int ChangeWorkerId(short iNewWorkerId);

        /// <summary>
        /// Stores the interface first so that the derived loader, which takes no interface, can
        /// reach the database through _DBInterface.
        /// </summary>
        public bool LoadFromDB(BCDBInterface a_DBInterface, short a_iItemId, int a_iAddsLineId, short a_iIndex)
        {
            _DBInterface = a_DBInterface;
            return LoadFromDB(a_iItemId, a_iAddsLineId, a_iIndex);
        }

        /// <summary>
        /// Writes nine fields in the order FromString reads them. iItemId, iAddsLineId, iIndex and
        /// the room and reservation fields are not written. The text round-trips only while sRemark
        /// and sGuestName contain no '~'.
        /// </summary>
        public override string ToString()
        {
            return iActivityItemId.ToString() + "~" + iActivityId.ToString() + "~" + iTreatId.ToString() + "~"
                + iWorkerId.ToString() + "~" + dtStart.ToString(sDateFormat, CultureInfo.InvariantCulture) + "~"
                + dtEnd.ToString(sDateFormat, CultureInfo.InvariantCulture) + "~" + iQty.ToString() + "~"
                + sRemark + "~" + sGuestName;
        }

        /// <summary>
        /// With fewer than nine fields this throws IndexOutOfRangeException. An empty or
        /// non-numeric number field throws FormatException. Extra fields after the ninth are
        /// ignored.
        /// </summary>
        public void FromString(string sLine)
        {
            string[] vsField = sLine.Split('~');
            iActivityItemId = Convert.ToInt16(vsField[0]);
            iActivityId = Convert.ToInt16(vsField[1]);
            iTreatId = Convert.ToInt32(vsField[2]);
            iWorkerId = Convert.ToInt16(vsField[3]);
            dtStart = DateTime.ParseExact(vsField[4], sDateFormat, CultureInfo.InvariantCulture);
            dtEnd = DateTime.ParseExact(vsField[5], sDateFormat, CultureInfo.InvariantCulture);
            iQty = Convert.ToInt16(vsField[6]);
            sRemark = vsField[7];
            sGuestName = vsField[8];
        }
    }
}
