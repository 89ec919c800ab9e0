/*
 * Holds one room line of a reservation: dates, guests, prices and flags, plus lists of extras,
 * coupons, cleanings, bills, monthly payments and client ids. dtEnd is the last night, and
 * check-out, night count and day use are derived from dtStart and dtEnd on each read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace EZCommon
{
    public class CSubItem
    {
        public short iItemId;
        public int iSubItemId;
        public short iItemBranchId;
        public bool bDorm;
        public string sName = "";
        public string sAltName = "";
        public string sRemark = "";
        public string sOperationRemark = "";
        public string sCheckInTime = "";
        public string sCheckOutTime = "";
        public int iLineId;
        public int iClientId;
        public short iResLineId;
        public short iRoomId;
        public short iRooms;
        public short iMaxPersons;
        public short iAdults;
        public short iChilds;
        public short iInfants;
        public short iPackageId;
        public short iRoomStatus;
        public DateTime dtStart;
        public DateTime dtEnd;
        public decimal cPrice;
        public decimal cUnitPrice;
        public decimal cDiscount;
        public decimal cMidaliaCommission;
        public decimal cPaid;
        public bool bBlock;
        public bool bCoupon;
        public bool bMngByBed;
        public bool bPaid;
        public bool bSmoking;
        public bool bStaff;
        public eBoardBase_t eBoardBase;
        public eNoVat_t eNoVat = eNoVat_t.NotSet;
        public List<CAdd> lstAdds = new List<CAdd>();
        public ArrayList lstCoupons = new ArrayList();
        public ArrayList lstCleanings = new ArrayList();
        public ArrayList lstBills = new ArrayList();
        public ArrayList lstMonthlyPayments = new ArrayList();
        public List<int> lstClientIds = new List<int>();
        /// <summary>
        /// Both stay null until assigned, unlike the lists above.
        /// </summary>
        public CMealsPlan MealsPlan;
        public CResNightPriceList ResNightPriceList;

        public string sDesc
        {
            get
            {
                // Returns sName, not sAltName.
                return sName;
            }
        }

        public DateTime dtCheckIn
        {
            get
            {
                return dtStart;
            }
        }

        public DateTime dtCheckOut
        {
            get
            {
                // Check-out is the day after the last night, so a start and end on the same day
                // means checking out the next day.
                return dtEnd.AddDays(1);
            }
        }

        public int iNights
        {
            get
            {
                // Counts both ends: a start equal to the end gives 1 night, and an end one day
                // before the start gives 0.
                return (dtEnd - dtStart).Days + 1;
            }
        }

        public bool bDayUse
        {
            get
            {
                // True only when dtEnd is before dtStart, which is the case where iNights is 0 or
                // less.
                return dtEnd < dtStart;
            }
        }

        public bool bIsPackageLine
        {
            get
            {
                // Based on iPackageId, unlike CAdd.bIsPackageLine, which uses a parent line id and
                // excludes headers.
                return iPackageId > 0;
            }
        }
    }
}
