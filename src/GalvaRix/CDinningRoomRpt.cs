/*
 * Builds the meal columns for a dining-room report and the row types the report fills.
 * CMealsTypes.Fill lists the three in-price meals as fixed headers, in an order chosen by report
 * type, and then appends meal types from the not-in-price query. GetMealTypeIndex later maps a
 * meal's type and id to a header position. Each report line carries a list of CRoomMeal counts,
 * and lines are grouped under a date node.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EZCommon;

namespace GalvaRix
{
    public class CMealHeader
    {
        //eExtraType_t.InPrice
        public Int16 iExtraType;
        /// <summary>
        /// Types 1 to 3 are matched by type alone. Type 4 entries are told apart by this id, which
        /// is 0 on the fixed headers.
        /// </summary>
        public Int16 iExtraId;
        public String sDesc;
        public int iTotalAdults;
        public int iTotalChilds;
    }

    public class CMealsTypes
    {
        public List<CMealHeader> lstMealsHeader;

        /// <summary>
        /// Rebuilds lstMealsHeader from scratch on each call. Every exception is swallowed, so the
        /// list can end up partial. The fixed headers sit in their own try, so a failure there
        /// still lets the not-in-price rows load.
        /// </summary>
        public void Fill(Int16 iItemId, BCDBInterface _DBInterface, eLang_t eLang, DateTime dtDate, eRpt_t eRpt)
        {
            lstMealsHeader = new List<CMealHeader>();
            try
            {
                /*
                 * Breakfast, Lunch and Dinner are in price.
                 * 
                 * Then the meals that are not in price.
                 * 
                 * Breakfast for morrow - if it is the last in price column.
                 * 
                 */

                CMealHeader c;
                DataSet ds = _DBInterface.dsMeals_InPrice(iItemId);
                try
                {
                    // Easy-meal reports start with lunch and show breakfast last as next day's
                    // breakfast; other reports use breakfast, lunch, dinner.
                    if (eRpt == eRpt_t.EasyMeal)
                    {
                        c = new CMealHeader();
                        c.iExtraType = 2;
                        c.iExtraId = 0;
                        c.sDesc = _DBInterface.Translate("Lunch", eLang);
                        lstMealsHeader.Add(c);
                        c = new CMealHeader();
                        c.iExtraType = 3;
                        c.iExtraId = 0;
                        c.sDesc = _DBInterface.Translate("Dinner", eLang);
                        lstMealsHeader.Add(c);
                        c = new CMealHeader();
                        c.iExtraType = 1;
                        c.iExtraId = 0;
                        c.sDesc = _DBInterface.Translate("Breakfast", eLang) + " " + _DBInterface.Translate("For tommorow", eLang);
                        lstMealsHeader.Add(c);
                    }
                    else
                    {
                        c = new CMealHeader();
                        c.iExtraType = 1;
                        c.iExtraId = 0;
                        c.sDesc = _DBInterface.Translate("Breakfast", eLang);
                        lstMealsHeader.Add(c);
                        c = new CMealHeader();
                        c.iExtraType = 2;
                        c.iExtraId = 0;
                        c.sDesc = _DBInterface.Translate("Lunch", eLang);
                        lstMealsHeader.Add(c);
                        c = new CMealHeader();
                        c.iExtraType = 3;
                        c.iExtraId = 0;
                        c.sDesc = _DBInterface.Translate("Dinner", eLang);
                        lstMealsHeader.Add(c);
                    }
                }
                catch
                {
                }

                ds = _DBInterface.dsMeals_NotInPrice(iItemId);
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    Int16 iExtraType = Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraType"]);
                    Int16 iExtraId = Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraId"]);
                    String sDesc = ds.Tables[0].Rows[i]["sDesc"].ToString();
                    // A type 1 row gets the translated for-tomorrow suffix before the duplicate
                    // check.
                    if (iExtraType == 1)
                    {
                        sDesc += " " + _DBInterface.Translate("For tommorow", eLang);
                    }
                    bool bAdded = false;
                    // A row of type 1 to 3 whose type already has a header is dropped, so each
                    // in-price meal keeps one column. Rows of higher types are always appended,
                    // even when their ids repeat.
                    if (iExtraType <= 3)//in price
                    {
                        for (int j = 0; !bAdded && j < lstMealsHeader.Count; j++)
                        {
                            bAdded = iExtraType == lstMealsHeader[j].iExtraType;
                        }
                    }
                    if (!bAdded)
                    {
                        c = new CMealHeader();
                        c.iExtraType = iExtraType;
                        c.iExtraId = iExtraId;
                        c.sDesc = sDesc;
                        lstMealsHeader.Add(c);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the header position for a meal, or -1. Types 1 to 3 match the first header of
        /// that type whatever the id; type 4 needs both type and id to match; other types never
        /// match. With headers Breakfast(1), Lunch(2), Dinner(3) and extra(4, id 7), the call (4,
        /// 7) gives 3 and (2, 5) gives 1. It throws if Fill was never called, since the list is
        /// then null.
        /// </summary>
        public int GetMealTypeIndex(Int16 iExtraType, Int16 iExtraId)
        {
            int index = -1;
            bool bFound = false;
            for (int i = 0; !bFound && i < lstMealsHeader.Count; i++)
            {
                index = i;
                CMealHeader mh = lstMealsHeader[i];
                bFound = iExtraType <= 3 && mh.iExtraType == iExtraType;//in price
                if (!bFound)
                {
                    bFound = iExtraType == 4 && mh.iExtraType == iExtraType && mh.iExtraId == iExtraId;//not in price
                }
            }
            if (!bFound)
            {
                return -1;
            }
            return index;
        }
    }

    /// <summary>
    /// Groups the report lines that belong to one date.
    /// </summary>
    public class CDinningRoomRpt_DateNode
    {
        public DateTime dtDate;
        public List<CDinningRoomRpt2_Line> lstValues;

        public CDinningRoomRpt_DateNode()
        {
        }
    }

    public class CDinningRoomRpt2_Line
    {
        public int iOrderId;
        public int iSubItemId;
        public string sClientName = "";
        public string sSubItemName = "";
        public Int16 iSalesSegment;
        public Int16 iRoomId;
        public string sRoomName = "";
        public Int16 iResLineId;
        public string sORemark = "";
        public string sOPrivateRemark = "";
        public List<CRoomMeal> aaMeals;

        public Int16 iBlockSort;
        public Int16 iSort;//20 diabetic - for example

        /// <summary>
        /// True when any meal on the line has an adult or a child. Infants are not counted, and an
        /// empty list gives false.
        /// </summary>
        public bool bHasPersons
        {
            get
            {
                bool bResult = false;
                for (int i = 0; !bResult && i < aaMeals.Count; i++)
                {
                    bResult = (aaMeals[i].iAdults > 0 || aaMeals[i].iChilds > 0);
                }
                return bResult;
            }
        }
    }
}
