/*
 * Holds one item's header details (names, city, phones, fax, e-mail, web site and SMS credit) and
 * fills them from the database, from a caret-delimited string, or writes them out as text or XML.
 * LoadFromDB reads the first row of the item info dataset. For a positive branch id it then
 * replaces the name and city with branch parameters, and it finally takes the web site from the
 * item's terms settings. ToString and FromString exchange ten fields in a fixed order. The two
 * sXml overloads emit the same elements, either as a standalone document or under a caller's node.
 * Until one of the loaders runs, the string fields stay empty and the numbers stay zero.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Xml;
using EZCommon;

namespace GalvaRix
{
    public class CItemResFormHeader
    {
        public short iItemId;
        public string sItemName = "";
        public string sItemName_1 = "";
        public string sCityName = "";
        public string sCityName_1 = "";
        public string sTel1 = "";
        public string sTel2 = "";
        public string sFax = "";
        public string sEmailAdd = "";
        public string sWebSite = "";
        /// <summary>
        /// Set only by LoadFromDB. None of ToString, FromString or either sXml overload carries it.
        /// </summary>
        public int iSMSCredit;

        /// <summary>
        /// Used only by LoadFromDB, for the item info, branch flags, parameters and terms settings.
        /// </summary>
        private BCDBInterface _DBInterface;

        public CItemResFormHeader(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Writes each field followed by '^', then three more '^'. Ten fields give thirteen
        /// separators, so Split yields fourteen parts, and FromString reads only the first ten.
        /// </summary>
        override public string ToString()
        {
            string strRes = "";

            strRes += iItemId.ToString() + "^";
            strRes += sItemName + "^";
            strRes += sItemName_1 + "^";
            strRes += sCityName + "^";
            strRes += sCityName_1 + "^";
            strRes += sTel1 + "^";
            strRes += sTel2 + "^";
            strRes += sFax + "^";
            strRes += sEmailAdd + "^";
            strRes += sWebSite + "^";
            // These trailing empty parts are skipped by FromString, which reads only the first ten
            // parts.
            strRes += "^";
            strRes += "^";
            strRes += "^";

            return strRes;
        }

        /// <summary>
        /// Reads the parts in the same order ToString writes them. A value that itself contains '^'
        /// adds a part and shifts every later field.
        /// </summary>
        public bool FromString(string s)
        {
            bool bRes = true;

            // A null string, fewer than ten parts, or a non-numeric or out-of-range id throws here
            // and turns the result to false. Fields assigned before the throw keep their new
            // values.
            try
            {
                int i = 0;
                string[] ss = s.Split(Convert.ToChar("^"));
                // Convert.ToInt16 limits the id to -32768..32767. For example, "40000" overflows
                // and makes FromString return false.
                iItemId = Convert.ToInt16(ss[i++]);
                sItemName = ss[i++];
                sItemName_1 = ss[i++];
                sCityName = ss[i++];
                sCityName_1 = ss[i++];
                sTel1 = ss[i++];
                sTel2 = ss[i++];
                sFax = ss[i++];
                sEmailAdd = ss[i++];
                sWebSite = ss[i++];
            }
            catch
            {
                bRes = false;
            }
            return bRes;
        }

        /// <summary>
        /// Returns the OuterXml of a new document whose root element is ItemHeader, holding one
        /// child per field.
        /// </summary>
        public string sXml()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement RootNode = xmlDoc.CreateElement("ItemHeader");
            xmlDoc.AppendChild(RootNode);

            XmlElement xmlElem1;
            XmlText xmlText;
            xmlElem1 = xmlDoc.CreateElement("iItemId");
            xmlText = xmlDoc.CreateTextNode(iItemId.ToString());
            xmlElem1.AppendChild(xmlText);
            RootNode.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sItemName");
            xmlText = xmlDoc.CreateTextNode(sItemName);
            xmlElem1.AppendChild(xmlText);
            RootNode.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sItemName_1");
            // An empty second-language name falls back to the main name. With sItemName "Alpha"
            // and sItemName_1 "", both elements read "Alpha".
            xmlText = xmlDoc.CreateTextNode((sItemName_1.Length > 0 ? sItemName_1 : sItemName));
            xmlElem1.AppendChild(xmlText);
            RootNode.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sCityName");
            xmlText = xmlDoc.CreateTextNode(sCityName);
            xmlElem1.AppendChild(xmlText);
            RootNode.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sCityName_1");
            xmlText = xmlDoc.CreateTextNode((sCityName_1.Length > 0 ? sCityName_1 : sCityName));
            xmlElem1.AppendChild(xmlText);
            RootNode.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sTel1");
            xmlText = xmlDoc.CreateTextNode(sTel1);
            xmlElem1.AppendChild(xmlText);
            RootNode.AppendChild(xmlElem1);

            // Each contact field is followed by a companion element holding its character count.
            // An empty sTel1 gives sTel1_Len "0".
            xmlElem1 = xmlDoc.CreateElement("sTel1_Len");
            xmlText = xmlDoc.CreateTextNode(sTel1.Length.ToString());
            xmlElem1.AppendChild(xmlText);
            RootNode.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sTel2");
            xmlText = xmlDoc.CreateTextNode(sTel2);
            xmlElem1.AppendChild(xmlText);
            RootNode.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sTel2_Len");
            xmlText = xmlDoc.CreateTextNode(sTel2.Length.ToString());
            xmlElem1.AppendChild(xmlText);
            RootNode.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sFax");
            xmlText = xmlDoc.CreateTextNode(sFax);
            xmlElem1.AppendChild(xmlText);
            RootNode.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sFax_Len");
            xmlText = xmlDoc.CreateTextNode(sFax.Length.ToString());
            xmlElem1.AppendChild(xmlText);
            RootNode.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sEmailAdd");
            xmlText = xmlDoc.CreateTextNode(sEmailAdd);
            xmlElem1.AppendChild(xmlText);
            RootNode.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sEmailAdd_Len");
            xmlText = xmlDoc.CreateTextNode(sEmailAdd.Length.ToString());
            xmlElem1.AppendChild(xmlText);
            RootNode.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sWebSite");
            xmlText = xmlDoc.CreateTextNode(sWebSite);
            xmlElem1.AppendChild(xmlText);
            RootNode.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sWebSite_Len");
            xmlText = xmlDoc.CreateTextNode(sWebSite.Length.ToString());
            xmlElem1.AppendChild(xmlText);
            RootNode.AppendChild(xmlElem1);

            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Writes the same element layout as the parameterless overload, but as a new ItemHeader
        /// child appended to the caller's RootNode inside the caller's document.
        /// </summary>
        public void sXml(ref XmlDocument xmlDoc, ref XmlElement RootNode)// ByRef
        {
            XmlElement ElemHeader;
            XmlElement xmlElem1;
            XmlText xmlText;
            ElemHeader = xmlDoc.CreateElement("ItemHeader");
            RootNode.AppendChild(ElemHeader);

            xmlElem1 = xmlDoc.CreateElement("iItemId");
            xmlText = xmlDoc.CreateTextNode(iItemId.ToString());
            xmlElem1.AppendChild(xmlText);
            ElemHeader.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sItemName");
            xmlText = xmlDoc.CreateTextNode(sItemName);
            xmlElem1.AppendChild(xmlText);
            ElemHeader.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sItemName_1");
            xmlText = xmlDoc.CreateTextNode((sItemName_1.Length > 0 ? sItemName_1 : sItemName));
            xmlElem1.AppendChild(xmlText);
            ElemHeader.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sCityName");
            xmlText = xmlDoc.CreateTextNode(sCityName);
            xmlElem1.AppendChild(xmlText);
            ElemHeader.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sCityName_1");
            xmlText = xmlDoc.CreateTextNode((sCityName_1.Length > 0 ? sCityName_1 : sCityName));
            xmlElem1.AppendChild(xmlText);
            ElemHeader.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sTel1");
            xmlText = xmlDoc.CreateTextNode(sTel1);
            xmlElem1.AppendChild(xmlText);
            ElemHeader.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sTel1_Len");
            xmlText = xmlDoc.CreateTextNode(sTel1.Length.ToString());
            xmlElem1.AppendChild(xmlText);
            ElemHeader.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sTel2");
            xmlText = xmlDoc.CreateTextNode(sTel2);
            xmlElem1.AppendChild(xmlText);
            ElemHeader.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sTel2_Len");
            xmlText = xmlDoc.CreateTextNode(sTel2.Length.ToString());
            xmlElem1.AppendChild(xmlText);
            ElemHeader.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sFax");
            xmlText = xmlDoc.CreateTextNode(sFax);
            xmlElem1.AppendChild(xmlText);
            ElemHeader.AppendChild(xmlElem1);
            // Trimming happens after the sFax element is written, so sFax keeps the untrimmed text
            // while sFax_Len counts the trimmed text. The field stays trimmed after the call. For
            // " 123 ", sFax holds " 123 " and sFax_Len holds "3".
            sFax = sFax.Trim();
            xmlElem1 = xmlDoc.CreateElement("sFax_Len");
            xmlText = xmlDoc.CreateTextNode(sFax.Length.ToString());
            xmlElem1.AppendChild(xmlText);
            ElemHeader.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sEmailAdd");
            xmlText = xmlDoc.CreateTextNode(sEmailAdd);
            xmlElem1.AppendChild(xmlText);
            ElemHeader.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sEmailAdd_Len");
            xmlText = xmlDoc.CreateTextNode(sEmailAdd.Length.ToString());
            xmlElem1.AppendChild(xmlText);
            ElemHeader.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sWebSite");
            xmlText = xmlDoc.CreateTextNode(sWebSite);
            xmlElem1.AppendChild(xmlText);
            ElemHeader.AppendChild(xmlElem1);

            xmlElem1 = xmlDoc.CreateElement("sWebSite_Len");
            xmlText = xmlDoc.CreateTextNode(sWebSite.Length.ToString());
            xmlElem1.AppendChild(xmlText);
            ElemHeader.AppendChild(xmlElem1);
        }

        /// <param name="iItemBranchId">Set Minus(-) For No Branch_ Name Search</param>
        public bool LoadFromDB(short a_iItemId, short a_iLang, short iItemBranchId)
        {
            // Stays false unless a row is found. An exception inside the try keeps whatever value
            // it had at that moment.
            bool bRes = false;
            int iItemBranchFlag = 0;
            iItemId = a_iItemId;

            // This call sits outside the try, so anything it throws reaches the caller.
            _DBInterface.WhoAmI(iItemId);
            try
            {
                string Prefix = "";

                // Only the first row of the first table is used. An empty result leaves all fields
                // except iItemId unchanged.
                DataSet ds = _DBInterface.dsResItemInfo(a_iItemId, iItemBranchId, a_iLang);
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    sItemName = ds.Tables[0].Rows[0]["sItemName"].ToString().Trim();
                    sItemName_1 = ds.Tables[0].Rows[0]["sItemName_1"].ToString().Trim();
                    // A non-empty second-language name replaces the main name. sItemName_1 keeps
                    // its own value.
                    if (sItemName_1 != null && sItemName_1.Length > 0)
                    {
                        sItemName = sItemName_1;
                    }

                    sCityName = ds.Tables[0].Rows[0]["sCityName"].ToString().Trim();
                    sTel1 = ds.Tables[0].Rows[0]["sTel1"].ToString().Trim();
                    sTel2 = ds.Tables[0].Rows[0]["sTel2"].ToString().Trim();
                    sFax = ds.Tables[0].Rows[0]["sFax"].ToString().Trim();
                    // Every '*' is removed from the e-mail address. For example, "a*b@x" becomes
                    // "ab@x".
                    sEmailAdd = ds.Tables[0].Rows[0]["sEmailAdd"].ToString().Trim().Replace("*", "");
                    // A DBNull credit throws here and jumps to the outer catch. bRes then stays
                    // false and the web site is not read.
                    iSMSCredit = Convert.ToInt32(ds.Tables[0].Rows[0]["iSMSCredit"]);
                    if (iItemBranchId > 0)
                    {
                        try
                        {
                            // If the branch lookup fails or returns no rows, the flag stays 0. The
                            // flag is also passed to the web site lookup below.
                            iItemBranchFlag = Convert.ToInt32(_DBInterface.dvItemBranches(iItemId, iItemBranchId)[0]["iFlag"]);
                        }
                        catch (Exception exception)
                        {
                        }

                        if ((iItemBranchFlag & (int)eItemBranchFlag.BranchDistinctName_10) == 0)
                        { Prefix = "BR." + iItemBranchId + "_"; }

                        if (iItemBranchId > 0)
                        {
                            Prefix = "BR." + iItemBranchId + "_";
                        }

                        // The parameter name combines the prefix and the language. For branch 3
                        // and language 2 the name is "ItemBranchName_BR.3_LG.2".
                        string sParamName = "ItemBranchName_" + Prefix + "LG." + a_iLang;
                        sItemName_1 = _DBInterface.GetParam(a_iItemId, sParamName);
                        // A missing or empty branch name falls back to the name already loaded, so
                        // sItemName never becomes empty here unless it already was.
                        if (sItemName_1 == null || sItemName_1.Length == 0)
                        {
                            sItemName_1 = sItemName;
                        }
                        sItemName = sItemName_1;

                        sParamName = "ItemBranchCityName_" + Prefix + "LG." + a_iLang;
                        string sCityName_B = _DBInterface.GetParam(a_iItemId, sParamName);
                        // A found branch city overwrites both city fields. If none is found,
                        // sCityName_1 keeps any earlier value, because this method sets it nowhere
                        // else.
                        if (!String.IsNullOrEmpty(sCityName_B)) { sCityName = sCityName_1 = sCityName_B; }
                    }
                    bRes = true;
                }
                else
                { bRes = false; }

                // The web site is looked up even when no item row was found. It is read for the
                // branch id passed in, including zero or negative values.
                CResTerms m_ResTerms = new CResTerms(_DBInterface);
                m_ResTerms.Fill(iItemId, eResTermsSettings_LineType_t.Id8_WebSiteAddress);
                List<BCResTermsSetting> lstWebSiteAddresse = m_ResTerms.GetAllValues(iItemId, iItemBranchId, a_iLang, eResTermsSettings_LineType_t.Id8_WebSiteAddress, iItemBranchFlag);

                // Every entry is assigned in turn, so the last one wins. An empty list leaves
                // sWebSite unchanged. An entry of another type throws on the cast and ends in the
                // outer catch.
                for (int i = 0; i < lstWebSiteAddresse.Count; i++)
                {
                    BCResTermsSetting rrt = lstWebSiteAddresse[i];
                    sWebSite = ((CResTermsSetting_WebSiteAddress)rrt).sValue;
                }
            }
            catch (Exception exception)
            {
            }
            // When a row was found and the failure came later, such as in the web site lookup, the
            // method still returns true.
            return bRes;
        }
    }
}
