/*
 * Loads ResTerms setting rows for an item into an in-memory list of typed setting objects, then
 * answers queries by filtering that list. Fill clears `_lst`, fetches rows through `dsSwitch` and
 * builds one subclass per row from its `ieLineType`. It copies the shared columns and then the
 * type-specific value columns. For file, picture and logo lines, a non-empty per-line parameter
 * takes precedence over the stored path. GetLine, GetAllValues and GetValues only read `_lst`, so
 * they see whatever the last Fill plus any later Add calls left there. GetValues matches on item,
 * branch, language and line type, then narrows further with bitmask flags, sub-item lists and
 * department relations.
 */
using System;
using System.Collections.Generic;

using System.Data;
using EZCommon;
using EzModel.Data;

namespace GalvaRix
{
    public class CResTerms
    {
        /// <summary>
        /// Used by Fill for rows and per-line parameter overrides, and by GetValues to build
        /// department relations and load extras.
        /// </summary>
        private BCDBInterface _DBInterface;
        /// <summary>
        /// Public and shared by every method here: Fill clears and refills it, Add appends to it,
        /// and the query methods only read it.
        /// </summary>
        public List<BCResTermsSetting> _lst = new List<BCResTermsSetting>();

        #region New board code
        /// <summary>
        /// Only stores the interface and loads nothing, so queries return empty results or null
        /// until Fill is called.
        /// </summary>
        public CResTerms(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;

        }

        /// <summary>
        /// Loads rows of every line type for the item; the Text value passed on has no effect
        /// because the flag is false.
        /// </summary>
        public void Fill(Int16 iItemId)
        {
            Fill(iItemId, false, eResTermsSettings_LineType_t.Text);
        }

        /// <summary>
        /// Loads only rows whose `ieLineType` equals the given type.
        /// </summary>
        public void Fill(Int16 iItemId, eResTermsSettings_LineType_t eLineType)
        {
            Fill(iItemId, true, eLineType);
        }

        private void Fill(Int16 iItemId, bool bSpecificLineType, eResTermsSettings_LineType_t eLineType)
        {

            // Clearing first means a repeated Fill replaces the list rather than appending, and it
            // also drops anything added earlier through Add.
            _lst.Clear();

            // With a specific type, a column-name/value pair is passed, for example `ieLineType`
            // and the type's integer as a string; otherwise the filter is null.
            DataSet ds = _DBInterface.dsSwitch(iItemId, "ResTerms",
                bSpecificLineType ? new string[] { "ieLineType", ((int)eLineType).ToString() } : null);

            // Only the first table of the returned DataSet is read.
            for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
            {

                DataRow dr = ds.Tables[0].Rows[j];
                BCResTermsSetting s;

                // Picks the subclass from the row's line type; Text and any value not listed here
                // fall to the default ResTermText object.
                switch ((eResTermsSettings_LineType_t)Convert.ToInt32(dr["ieLineType"]))
                {
                    case eResTermsSettings_LineType_t.AttachFile:
                        s = new CResTermsSetting_AttachFile();
                        break;
                    case eResTermsSettings_LineType_t.ImgLink:
                        s = new CResTermsSetting_ImgLink();
                        break;
                    case eResTermsSettings_LineType_t.BottomPicture:
                        s = new CResTermsSetting_BottomPicture();
                        break;
                    case eResTermsSettings_LineType_t.BottomText:
                        s = new CResTermsSetting_BottomText();
                        break;
                    case eResTermsSettings_LineType_t.DisplayCityName:
                        s = new CResTermsSetting_DisplayCityName();
                        break;
                    case eResTermsSettings_LineType_t.DisplayName:
                        s = new CResTermsSetting_DisplayName();
                        break;
                    case eResTermsSettings_LineType_t.HeaderPicture:
                        s = new CResTermsSetting_HeaderPicture();
                        break;
                    case eResTermsSettings_LineType_t.WebSiteAddress:
                        s = new CResTermsSetting_WebSiteAddress();
                        break;
                    case eResTermsSettings_LineType_t.SMS:
                        s = new CResTermsSetting_SMS();
                        break;
                    case eResTermsSettings_LineType_t.Logo:
                        s = new CResTermsSetting_Logo();
                        break;
                    default:
                        s = new CResTermsSetting_ResTermText();
                        break;
                }

                s.bActive = Convert.ToBoolean(dr["bActive"]);
                s.iFlag_eOrderLineType = Convert.ToInt32(dr["iFlag_eOrderLineType"]);
                s.iFlag_eOrderType2 = Convert.ToInt32(dr["iFlag_eOrderType2"]);
                s.iItemBranchId = Convert.ToInt16(dr["iItemBranchId"]);
                s.iItemId = Convert.ToInt16(dr["iItemId"]);
                s.iLang = Convert.ToInt16(dr["iLang"]);
                s.iLineId = Convert.ToInt32(dr["iLineId"]);

                s.iSalesSegment = Convert.ToInt32(dr["iSalesSegment"]);
                s.iSelfCustField_0 = Convert.ToInt32(dr["iSelfCustField_0"]);

                s.iSort = Convert.ToInt16(dr["iSort"]);
                s.lstSIs = dr["lstSIs"].ToString();

                // Reading `lstDepts` inside try means that any failure, such as a missing column,
                // leaves the field at the object's own default instead of aborting the whole load.
                try
                {
                    s.lstDepts = dr["lstDepts"].ToString();
                }
                catch
                {

                }
                // Holds the per-line parameter for the cases that allow a local override.
                string sValue = "";
                // Switches again on the same column, so each cast below matches the object the
                // first switch created for that row.
                switch ((eResTermsSettings_LineType_t)Convert.ToInt32(dr["ieLineType"]))
                {
                    case eResTermsSettings_LineType_t.AttachFile:
                        (s as CResTermsSetting_AttachFile).sPath = dr["sValue_0"].ToString();
                        sValue = _DBInterface.GetParam((short)s.iItemId, "ResTerm_LocalValue_" + s.iLineId.ToString());
                        if ((sValue != null) && (sValue.Length > 0))
                        {
                            (s as CResTermsSetting_AttachFile).sPath = sValue;
                        }
                        break;
                    case eResTermsSettings_LineType_t.BottomPicture:
                        (s as CResTermsSetting_BottomPicture).sPath = dr["sValue_0"].ToString();
                        // Same override rule as AttachFile, keyed by this line's id.
                        sValue = _DBInterface.GetParam((short)s.iItemId, "ResTerm_LocalValue_" + s.iLineId.ToString());
                        if ((sValue != null) && (sValue.Length > 0))
                        {
                            (s as CResTermsSetting_BottomPicture).sPath = sValue;
                        }
                        break;
                    case eResTermsSettings_LineType_t.BottomText:
                        (s as CResTermsSetting_BottomText).sValue = dr["sValue_0"].ToString();
                        break;
                    case eResTermsSettings_LineType_t.DisplayCityName:
                        (s as CResTermsSetting_DisplayCityName).sValue = dr["sValue_0"].ToString();
                        break;
                    case eResTermsSettings_LineType_t.DisplayName:
                        (s as CResTermsSetting_DisplayName).sValue = dr["sValue_0"].ToString();
                        break;
                    case eResTermsSettings_LineType_t.HeaderPicture:
                        (s as CResTermsSetting_HeaderPicture).sPath = dr["sValue_0"].ToString();
                        // Same override rule as AttachFile, keyed by this line's id.
                        sValue = _DBInterface.GetParam((short)s.iItemId, "ResTerm_LocalValue_" + s.iLineId.ToString());
                        if ((sValue != null) && (sValue.Length > 0))
                        {
                            (s as CResTermsSetting_HeaderPicture).sPath = sValue;
                        }
                        break;
                    case eResTermsSettings_LineType_t.WebSiteAddress:
                        (s as CResTermsSetting_WebSiteAddress).sValue = dr["sValue_0"].ToString();
                        break;
                    // SMS takes its value from `sValue_1`, unlike the other single-value types,
                    // which use `sValue_0`.
                    case eResTermsSettings_LineType_t.SMS:
                        (s as CResTermsSetting_SMS).sValue = dr["sValue_1"].ToString();
                        break;
                    case eResTermsSettings_LineType_t.Logo:
                        (s as CResTermsSetting_Logo).Fill(dr["sValue_0"].ToString(), dr["sValue_1"].ToString());
                        sValue = _DBInterface.GetParam((short)s.iItemId, "ResTerm_LocalValue_" + s.iLineId.ToString());
                        if ((sValue != null) && (sValue.Length > 0))
                        {
                            (s as CResTermsSetting_Logo).LocalPath = sValue;
                        }
                        break;
                    case eResTermsSettings_LineType_t.ImgLink:
                        (s as CResTermsSetting_ImgLink).LnkUrl = dr["sValue_0"].ToString();
                        (s as CResTermsSetting_ImgLink).ImageUrl = dr["sValue_1"].ToString();
                        break;
                    // Text and unrecognised types keep a header from `sValue_0` and a body from
                    // `sValue_1`.
                    default:
                        (s as CResTermsSetting_ResTermText).sHeader = dr["sValue_0"].ToString();
                        (s as CResTermsSetting_ResTermText).sBody = dr["sValue_1"].ToString();
                        break;
                }

                // Freshly loaded lines start as not needing an update; SetAllNeedUpdate is the
                // method here that sets the flag back to true on all of them.
                s.bNeedUpdate = false;

                _lst.Add(s);
            }

        }

        /// <summary>
        /// Appends without checking for duplicates, so the same item and line id can appear twice;
        /// GetLine then returns the earlier one.
        /// </summary>
        public void Add(BCResTermsSetting ResTerm)
        {
            // The list field is public and can be set to null from outside, so it is recreated
            // before appending.
            if (_lst == null)
            {
                _lst = new List<BCResTermsSetting>();
            }

            _lst.Add(ResTerm);
        }


        #endregion

        /// <summary>
        /// Returns the first line matching both item and line id. A line id of 0 returns null at
        /// once, and negative ids never match because of the `iLineId &gt; 0` test.
        /// </summary>
        public BCResTermsSetting GetLine(Int16 iItemId, int iLineId)
        {
            if (iLineId == 0)
            {
                return null;
            }
            foreach (BCResTermsSetting rtl in _lst)
            {
                if ((rtl.iItemId == iItemId) && (rtl.iLineId == iLineId) && (iLineId > 0))
                {
                    return rtl;
                }
            }
            return null;
        }

        /// <summary>
        /// Exact match on item, branch, language and line type with no flag filtering; the branch
        /// is used as given.
        /// </summary>
        public List<BCResTermsSetting> GetAllValues(Int16 iItemId, Int16 iItemBranchId, Int16 iLang, eResTermsSettings_LineType_t eLineType, int iItemBranch_Flag)
        {
            List<BCResTermsSetting> a_lst = new List<BCResTermsSetting>();

            foreach (BCResTermsSetting rtl in _lst)
            {
                if ((rtl.iItemId == iItemId) &&
                    (rtl.iItemBranchId == iItemBranchId) &&
                    (rtl.iLang == iLang) &&
                    (rtl.eLineType == eLineType))
                {
                    a_lst.Add(rtl);
                }

            }

            // Calls List.Sort with no comparer, so the order comes from BCResTermsSetting's own
            // comparison.
            a_lst.Sort();

            return a_lst;
        }

        /// <summary>
        /// Returns the lines for one item, branch, language and type that also pass every context
        /// filter below, sorted the same way as GetAllValues.
        /// </summary>
        public List<BCResTermsSetting> GetValues(Int16 iItemId, Int16 iItemBranchId, Int16 iParentItemId,
            Int16 iLang, eResTermsSettings_LineType_t eLineType, int iItemBranch_Flag, eOrderLineType_t eOrderLineType,
            bool bResWithNoLina, bool bWithCoupon, bool bWithAgent, bool bResEngine, int iSalesSegment, int iSelfCustFld_0,
            List<int> lstSubItems, List<int> lstExtras)
        {
            // Depending on the line type, a bit in `iItemBranch_Flag` switches matching to branch
            // 0. Text and BottomText use bit 2, Logo uses 4, AttachFile and ImgLink use 8,
            // WebSiteAddress uses 16. E.g. a flag of 6 sends a Logo query to branch 0 (6 & 4 = 4)
            // but keeps the branch for WebSiteAddress (6 & 16 = 0).
            Int16 _iItemBranchId = iItemBranchId;

            switch (eLineType)
            {
                case eResTermsSettings_LineType_t.Text:
                case eResTermsSettings_LineType_t.BottomText:
                    if ((iItemBranch_Flag & 2) > 0)
                    {
                        _iItemBranchId = 0;
                    }
                    break;
                case eResTermsSettings_LineType_t.Logo:
                    if ((iItemBranch_Flag & 4) > 0)
                    {
                        _iItemBranchId = 0;
                    }
                    break;
                case eResTermsSettings_LineType_t.AttachFile:
                case eResTermsSettings_LineType_t.ImgLink:
                    if ((iItemBranch_Flag & 8) > 0)
                    {
                        _iItemBranchId = 0;
                    }
                    break;
                case eResTermsSettings_LineType_t.WebSiteAddress:
                    if ((iItemBranch_Flag & 16) > 0)
                    {
                        _iItemBranchId = 0;
                    }
                    break;
                // All other line types always match on the caller's branch.
                default:
                    _iItemBranchId = iItemBranchId;
                    break;
            }

            List<BCResTermsSetting> a_lst = new List<BCResTermsSetting>();

            foreach (BCResTermsSetting rtl in _lst)
            {
                if ((rtl.iItemId == iItemId) &&
                    (rtl.iItemBranchId == _iItemBranchId) &&
                    (rtl.iLang == iLang) &&
                    (rtl.eLineType == eLineType))
                {

                    // Every later test either runs only while `bAdd` is still true or leaves it
                    // false, so the first failing test excludes the line.
                    bool bAdd = true;

                    //--RES LINE SOURCE---------------------------------------------
                    if (bAdd)
                    {
                        // A zero flag accepts any order line type; otherwise bit 2^type must be
                        // set. E.g. type 3 needs bit 8, and a flag of 10 (binary 1010) has it, so
                        // the line is kept.
                        bAdd = (rtl.iFlag_eOrderLineType == 0) ||
                            ((rtl.iFlag_eOrderLineType & Convert.ToInt32(Math.Pow(2, (int)eOrderLineType))) > 0);
                    }

                    //--RES WITH NO LINA--------------------------------------------
                    if (bResWithNoLina)
                    {
                        if (bAdd)
                        {
                            // A zero `iFlag_eOrderType2` passes every check of this kind. Here
                            // `bResWithNoLina` true needs bit 4 (2^2), and false needs bit 2
                            // (2^1).
                            bAdd = (rtl.iFlag_eOrderType2 == 0) ||
                                    ((rtl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 2))) > 0);
                        }
                    }
                    else
                    {
                        if (bAdd)
                        {
                            bAdd = (rtl.iFlag_eOrderType2 == 0) ||
                                    ((rtl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 1))) > 0);
                        }
                    }

                    //--RES WITH COUPON---------------------------------------------
                    if (bWithCoupon)
                    {
                        if (bAdd)
                        {
                            // With a coupon the line needs bit 8 (2^3); without one it needs bit
                            // 16 (2^4).
                            bAdd = (rtl.iFlag_eOrderType2 == 0) ||
                                    ((rtl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 3))) > 0);
                        }
                    }
                    else
                    {
                        if (bAdd)
                        {
                            bAdd = (rtl.iFlag_eOrderType2 == 0) ||
                                    ((rtl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 4))) > 0);
                        }
                    }

                    //--RES WITH AGENT----------------------------------------------
                    if (bWithAgent)
                    {
                        if (bAdd)
                        {
                            // With an agent the line needs bit 64 (2^6); without one it needs bit
                            // 32 (2^5).
                            bAdd = (rtl.iFlag_eOrderType2 == 0) ||
                                    ((rtl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 6))) > 0);
                        }
                    }
                    else
                    {
                        if (bAdd)
                        {
                            bAdd = (rtl.iFlag_eOrderType2 == 0) ||
                                    ((rtl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 5))) > 0);
                        }
                    }

                    //--RES--ENGINE-------------------------------------------------
                    if (((rtl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 7))) > 0) |
                        ((rtl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 8))) > 0))
                    {
                        // Reached only when the line carries bit 128 or 256; lines with neither
                        // skip this check whatever `bResEngine` is. True then requires 128 and
                        // false requires 256, so a line with both bits passes either way.
                        if (bResEngine)
                        {
                            if (bAdd)
                            {
                                bAdd = (rtl.iFlag_eOrderType2 == 0) ||
                                        ((rtl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 7))) > 0);
                            }
                        }
                        else
                        {
                            if (bAdd)
                            {
                                bAdd = (rtl.iFlag_eOrderType2 == 0) ||
                                        ((rtl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 8))) > 0);
                            }
                        }
                    }



                    //--SALES-SEGMENT-----------------------------------------------
                    if (bAdd)
                    {
                        // The caller's segment is a bit index, e.g. segment 2 requires bit 4 in
                        // the line's mask; a zero mask accepts every segment.
                        bAdd = (rtl.iSalesSegment == 0) ||
                            ((rtl.iSalesSegment & Convert.ToInt32(Math.Pow(2, iSalesSegment))) > 0);
                    }


                    //--SELF-CUST-FIELD---------------------------------------------
                    if (bAdd)
                    {
                        // Same bit-index rule as the sales segment, applied to `iSelfCustField_0`.
                        bAdd = (rtl.iSelfCustField_0 == 0) ||
                            ((rtl.iSelfCustField_0 & Convert.ToInt32(Math.Pow(2, iSelfCustFld_0))) > 0);
                    }

                    //--SUB-ITEMS---------------------------------------------------
                    if ((bAdd) && (rtl.lstSIs.Length > 0) && (lstSubItems != null) && (lstSubItems.Count > 0))
                    {
                        // Applied only when the line lists sub-items and the caller passes some.
                        // At least one caller id must then appear wrapped in semicolons, e.g. id 7
                        // matches ";3;7;" but not "7;3;".
                        bAdd = false;
                        for (int l = 0; (!bAdd) && (l < (lstSubItems.Count)); l++)
                        {
                            bAdd = (rtl.lstSIs.IndexOf(";" + lstSubItems[l] + ";") > -1);
                        }
                    }

                    //--DEPTS-------------------------------------------------------

                    if ((bAdd) && (rtl.lstDepts.Length > 0))
                    {
                        // A line with departments is excluded unless some caller extra falls under
                        // one of them, so a null or empty `lstExtras` always drops such a line.
                        bAdd = false;

                        if ((lstExtras != null) && (lstExtras.Count > 0))
                        {
                            // Built once per candidate line from the parent item and language, and
                            // used for every department and extra comparison of that line.
                            CDeptsRelations d_r = new CDeptsRelations(_DBInterface, iParentItemId, (eLang_t)iLang);
                            string lstDepts = rtl.lstDepts;
                            // Dropping the leading semicolon keeps Split from yielding an empty
                            // first element.
                            if (lstDepts.Substring(0, 1) == ";")
                            {
                                lstDepts = lstDepts.Substring(1);
                            }
                            string[] dpt = lstDepts.Split(Convert.ToChar(";"));

                            for (int i = 0; (!bAdd) && (i < lstExtras.Count); i++)
                            {
                                // Each extra is loaded from the database again for every line that
                                // reaches this point.
                                CExtra e = new CExtra(_DBInterface);
                                e.Fill(iItemId, Convert.ToInt16(lstExtras[i]));
                                for (int j = 0; (!bAdd) && (j < dpt.Length); j++)
                                {
                                    Int16 iSubDeptId = 0;

                                    // Empty or non-numeric parts, such as the one after a trailing
                                    // semicolon, fail to parse, stay 0 and are skipped by the `>
                                    // 0` test.
                                    try { iSubDeptId = Convert.ToInt16(dpt[j]); }
                                    catch { }

                                    // Passes when `IsSonOf` holds between the listed department
                                    // and the extra's `iSubDeptId`; the first such pair ends both
                                    // loops.
                                    if ((iSubDeptId > 0) && (d_r.IsSonOf(iSubDeptId, e.iSubDeptId)))
                                    {
                                        bAdd = true;
                                    }
                                }
                            }
                        }
                    }

                    if (bAdd)
                    {
                        a_lst.Add(rtl);
                    }
                }

            }

            a_lst.Sort();

            return a_lst;
        }

        /// <summary>
        /// Marks every loaded line as needing an update; the result is always true.
        /// </summary>
        public bool SetAllNeedUpdate()
        {
            bool bRes = true;
            foreach (BCResTermsSetting rtl in _lst)
            {
                rtl.bNeedUpdate = true;
            }
            return bRes;
        }



    }
}
