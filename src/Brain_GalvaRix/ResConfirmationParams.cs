/*
 * Loads the reservation-confirmation display settings for one account, and optionally one of its
 * branches, into public fields. It then writes a subset of them as child elements under an XML
 * root. Fill must run first, because it stores the database interface and the account identity
 * (Item) that Xml reads. Fill reads flat parameters through GetParam, header colours under a
 * branch-specific key, and logo settings from the first ResForm terms row. When the logo comes
 * from the site, it probes a web image location through sLogo_FromSite. Most reads are guarded one
 * by one, so a single bad value leaves only its own field at the default.
 */
using EZCommon;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GalvaRix
{
    /// <summary>
    /// Field initialisers are the defaults that remain whenever a parameter is missing or fails to
    /// convert. bMnthlyPay_CoordinatePayments starts true, and only an explicit "0" turns it off.
    /// </summary>
    public class ResConfirmationParams
    {
        public bool bRecycleRes = false;
        public bool bExtendedSignature = false;
        public bool bNotDisplayCCDetails = false;
        public bool bEventsNConferences = false;
        public bool bDoNotDisplayRoomsName = false;
        public bool bDonNotDisplayNightCount = false;
        public bool bDoNotDisplaySigniture = false;
        public bool bDoNotDisplaySIName = false;
        public bool bMnthlyPay_CoordinatePayments = true;
        public bool bNoTotals_Quotation = false;
        public bool bGroupResForm_HideLinePrice = false;
        public bool bPropertyManagement = false;
        public bool bDisplay_BoardBase = false;
        public bool bResForm_Display_CouponName = false;
        public bool bItemLogo = false;
        public bool b = false;
        /// <summary>
        /// Set from the logo style in Fill: RightCorner gives "5", Center gives "9" and any other
        /// style gives "1". It stays empty when no terms row is returned.
        /// </summary>
        public string sLogoLocation = "";
        public string sLogoPath = "";
        /// <summary>
        /// Header colours are stored with any '#' removed, and they are filled only when the colour
        /// parameter is non-empty.
        /// </summary>
        public string sHeader_BK = "";
        public string sHeader_FC = "";
        /// <summary>
        /// Width comes from the logo terms row and stays 100 if that row is absent or its width
        /// fails to convert.
        /// </summary>
        public int iLogoWidth = 100;
        public int iRefConf_ShowLineDiscount = 0;
        public int iExtendedSignature_BySalesSegment = 0;
        /// <summary>
        /// Read from parameter iRefConf_ShowCheckInOutTime; it is 0 when the value is missing or
        /// not numeric.
        /// </summary>
        public int iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways = 0;
        public string sAltReservationForm_0 = "";
        public string sAltReservationForm_1 = "";  
        
        /// <summary>
        /// Account identity set by Fill; Xml reads its parent and item ids, so Xml needs a prior
        /// Fill that got past the WhoAmI call.
        /// </summary>
        private CWhoAmI Item;
        private BCDBInterface _DBInterface;
        
        /// <summary>
        /// Retrieve account resession parameters from database -
        /// </summary>
        /// <param name="a_DBInterface">Database data access layer object</param>
        /// <param name="iItemId">Account key</param>
        /// <param name="iItemBranchId">Account branch key</param>
        /// <returns>
        /// Retrieval status:
        /// true is the information was successfully retrieved from database, otherwise false.
        /// </returns>
        public bool Fill(BCDBInterface a_DBInterface, short iItemId, short iItemBranchId)
        {
            // Stored for Xml, which builds the header block through the same interface.
            _DBInterface = a_DBInterface;
            string sParamName;
            int iBrPrefFlag = 0;
            bool bRes = true;

            try
            {
                // The branch flag feeds the terms lookup below; it stays 0 with no branch, or when
                // the branch row is missing or won't convert.
                if (iItemBranchId > 0)
                {
                    DataView dv = _DBInterface.dvItemBranches(iItemId, iItemBranchId);
                    try { iBrPrefFlag = Convert.ToInt32(dv[0]["iFlag"]); }
                    catch { iBrPrefFlag = 0; }
                }

                // Boolean parameters here match only the exact text of true.ToString(), which is
                // "True". A value of "true" or "1", or no value at all, leaves the flag false.
                bDoNotDisplaySigniture = (_DBInterface.GetParam(iItemId, "bResConf_DoNotDisplaySigniture") == true.ToString());
                bDoNotDisplaySIName = (_DBInterface.GetParam(iItemId, "bResConf_DoNotDisplaySIName") == true.ToString());
                bDoNotDisplayRoomsName = (_DBInterface.GetParam(iItemId, "bResConf_DoNotDisplayRoomName") == true.ToString());
                bDonNotDisplayNightCount = (_DBInterface.GetParam(iItemId, "bResConf_DoNotDisplayNightsCount") == true.ToString());
                // Only an exact "0" clears this flag; any other value, including none, keeps the
                // default true.
                if (_DBInterface.GetParam(iItemId, "MnthlyPay_CoordinatePayments") == "0")
                    bMnthlyPay_CoordinatePayments = false;

                sParamName = "bResConf_ExtendedSignature";
               
                bExtendedSignature = (_DBInterface.GetParam(iItemId, sParamName) == true.ToString());
                // Convert.ToInt32 turns a null string into 0 and throws on non-numeric text, which
                // the catch also maps to 0.
                try
                {
                    iExtendedSignature_BySalesSegment = Convert.ToInt32(_DBInterface.GetParam(iItemId, "iResComf_ExtSignature_iSalesSegment"));
                }
                catch
                {
                    iExtendedSignature_BySalesSegment = 0;
                }

                bNotDisplayCCDetails = (_DBInterface.GetParam(iItemId, "bResConf_DoNotDisplayCCDetails") == true.ToString());
                bEventsNConferences = (_DBInterface.GetParam(iItemId, "bEventsNConferences") == true.ToString());

                string sBKey1;
                // Branch-specific key suffix: branch 3 reads "ResConf_HeaderClrBR.3_", while
                // branch 0 reads plain "ResConf_HeaderClr".
                sBKey1 = iItemBranchId > 0 ? "BR." + iItemBranchId.ToString() + "_" : "";
                string sHeader = _DBInterface.GetParam(iItemId, "ResConf_HeaderClr" + sBKey1);
                // The value is split on ';' into background then font colour; for example
                // "#112233;#ffffff" gives sHeader_BK "112233" and sHeader_FC "ffffff".
                if (sHeader != null && sHeader.Length > 0)
                {
                    try
                    {
                        // The default is assigned before indexing, so a failure after this line
                        // leaves that value in place.
                        sHeader_BK = "003c79";
                        string[] ss = sHeader.Split(Convert.ToChar(";"));
                        sHeader_BK = ss[0];
                        sHeader_BK = sHeader_BK.Replace("#", "");
                    }
                    catch { }
                    try
                    {
                        // With only one part, such as "112233", ss[1] throws and the font colour
                        // stays "white".
                        sHeader_FC = "white";
                        string[] ss = sHeader.Split(Convert.ToChar(";"));
                        sHeader_FC = ss[1];
                        sHeader_FC = sHeader_FC.Replace("#", "");
                    }
                    catch
                    {
                    }
                }


                // This must succeed before Xml is called, and before the parameter reads below
                // that key on Item.iItemId instead of the iItemId argument.
                Item = _DBInterface.WhoAmI(iItemId);


                // The terms object is filled for ResForm lines, then queried with the account,
                // branch, parent account and branch flag. Only the first returned row is used,
                // read as logo settings.
                CResTerms ResTerms = new CResTerms(_DBInterface);
                ResTerms.Fill(iItemId, eResTermsSettings_LineType_t.ResForm);
                List<BCResTermsSetting> ResTermsRows = new List<BCResTermsSetting>();

                ResTermsRows = ResTerms.GetValues(iItemId, iItemBranchId, Item.iParentItemId, (short)0, eResTermsSettings_LineType_t.ResForm, iBrPrefFlag, eOrderLineType_t.UNKNOWN, false, false, false, false, 0, 0, new List<int>(), new List<int>());

                if (ResTermsRows.Count > 0)
                {
                    try
                    {
                        // A failing cast or read drops into the empty catch, leaving logo path,
                        // flag and location at their previous values.
                        if (((CResTermsSetting_Logo)ResTermsRows[0]).bLogo_TakeFromSite)
                        {
                            // For a site logo, sLogoPath may come back empty when no image
                            // answers, yet bItemLogo is still set.
                            sLogoPath = sLogo_FromSite(iItemId);
                            bItemLogo = true;
                        }
                        else
                        {

                            string sp = ((CResTermsSetting_IMG)(CResTermsSetting_Logo)ResTermsRows[0]).LocalPath;
                            // A configured local path that no longer exists on disk falls back to
                            // the site image; an empty path means no logo.
                            if (sp.Length > 0)
                            {
                                if (System.IO.File.Exists(sp))
                                {
                                    sLogoPath = sp;
                                }
                                else
                                {
                                    sLogoPath = sLogo_FromSite(iItemId);
                                }
                                bItemLogo = true;
                            }
                            else
                            {
                                bItemLogo = false;
                            }
                        }
                        if (((CResTermsSetting_Logo)ResTermsRows[0]).Style == eResTermsSettings_Style_t.RightCorner)
                        {
                            sLogoLocation = "5";
                        }
                        else if (((CResTermsSetting_Logo)ResTermsRows[0]).Style == eResTermsSettings_Style_t.Center)
                        {
                            sLogoLocation = "9";
                        }
                        else
                        {
                            sLogoLocation = "1";
                        }
                    }
                    catch
                    {

                    }

                    try
                    {
                        // Width is read under its own guard, so a failure here leaves iLogoWidth
                        // at 100 without undoing the logo settings above.
                        iLogoWidth = Convert.ToInt32(((CResTermsSetting_Logo)ResTermsRows[0]).Width);
                    }
                    catch { }

                }

                try
                {
                    bNoTotals_Quotation = _DBInterface.GetParam(Item.iItemId, "bNoTotals_Quotation") == true.ToString();
                }
                catch { }
                try
                {
                    bGroupResForm_HideLinePrice = _DBInterface.GetParam(Item.iItemId, "bGroupResForm_HideLinePrice") == true.ToString();
                }
                catch { }
                try
                {
                    bPropertyManagement = _DBInterface.GetParam(Item.iItemId, "bPropertyManagement") == true.ToString();
                }
                catch { }

                try
                {
                    // Convert.ToBoolean accepts "True" or "False" in any letter case, unlike the
                    // string comparisons above; other text throws and keeps the false default.
                    bDisplay_BoardBase = Convert.ToBoolean(_DBInterface.GetParam(iItemId, "bDisplay_BoardBase"));
                }
                catch { }

                try
                {
                    bResForm_Display_CouponName = Convert.ToBoolean(_DBInterface.GetParam(iItemId, "bResForm_Display_CouponName"));
                }
                catch { }

                try
                {
                    iRefConf_ShowLineDiscount = Convert.ToInt32(_DBInterface.GetParam(Item.iItemId, "iRefConf_ShowLineDiscount"));
                }
                catch { }

                // Null results are replaced by empty strings, so callers see "" rather than null.
                sAltReservationForm_0 = _DBInterface.GetParam(Item.iItemId, "sAltReservationForm_0");
                if (sAltReservationForm_0 == null) sAltReservationForm_0 = "";
                sAltReservationForm_1 = _DBInterface.GetParam(Item.iItemId, "sAltReservationForm_1");
                if (sAltReservationForm_1 == null) sAltReservationForm_1 = "";

                try
                {
                    iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways = Convert.ToInt32(_DBInterface.GetParam(Item.iItemId, "iRefConf_ShowCheckInOutTime"));
                }
                catch 
                { 
                    iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways = 0;
                }


                // Reaching here means no unguarded step threw. An earlier unguarded failure
                // returns false, keeping the fields assigned up to that point.
                bRes = true;
            }
            catch
            {
                bRes = false;
            }



            return bRes;
        }

        /// <summary>
        /// Probes the account's site logo with HEAD requests, trying the .png name first and the
        /// .jpg name only if that fails. It returns the URL of the first that answers, or an empty
        /// string. GetResponse throws on error status codes such as 404, so a caught exception
        /// marks that image as absent.
        /// </summary>
        public string sLogo_FromSite(short iItemId)
        {

            string sPath = "";
            string sURL = "https://images.example/Images/" + iItemId.ToString() + "/Logo.png";
            System.Net.HttpWebResponse response = null;

            var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(sURL);
            request.Method = "HEAD";
            bool bf = false;

            try
            {
                response = (System.Net.HttpWebResponse)request.GetResponse();
                bf = true;
            }
            catch (Exception) { }
            finally
            {
                // Closing the response releases the connection; a HEAD response has no body to
                // read.
                if (response != null)
                {
                    response.Close();
                }
            }

            if (bf == false)
            {
                sURL = "https://images.example/Images/" + iItemId.ToString() + "/Logo.jpg";
                request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(sURL);
                request.Method = "HEAD";

                try
                {
                    response = (System.Net.HttpWebResponse)request.GetResponse();
                    bf = true;
                }
                catch (Exception) { }
                finally
                {
                    if (response != null)
                    {
                        response.Close();
                    }
                }
            }

            // sURL holds the last URL tried, so when bf is true it is the one that answered.
            if (bf == true)
            {
                sPath = sURL;
            }

            return sPath;
        }

        /// <summary>
        /// Appends one element per setting under RootNode, writing flags as "1" or "0". It relies
        /// on Item and _DBInterface having been set by Fill.
        /// </summary>
        public void Xml(ref System.Xml.XmlDocument xmlDoc, ref System.Xml.XmlElement RootNode, short iLang, short iItemBranchId)
        {
            System.Xml.XmlElement xmlOrderNode = xmlDoc.CreateElement("iLang");
            System.Xml.XmlText xmlOrder_iLang = xmlDoc.CreateTextNode(iLang.ToString());
            xmlOrderNode.AppendChild(xmlOrder_iLang);
            RootNode.AppendChild(xmlOrderNode);
            xmlOrderNode = xmlDoc.CreateElement("bHeadOffice");
            xmlOrder_iLang = xmlDoc.CreateTextNode((Item.iParentItemId == Item.iItemId) ? "0" : "1");
            xmlOrderNode.AppendChild(xmlOrder_iLang);
            RootNode.AppendChild(xmlOrderNode);

            xmlOrderNode = xmlDoc.CreateElement("bItemLogo");
            xmlOrder_iLang = xmlDoc.CreateTextNode((bItemLogo) ? "1" : "0");
            xmlOrderNode.AppendChild(xmlOrder_iLang);
            RootNode.AppendChild(xmlOrderNode);
            xmlOrderNode = xmlDoc.CreateElement("sLogoLocation");
            xmlOrder_iLang = xmlDoc.CreateTextNode(sLogoLocation);
            xmlOrderNode.AppendChild(xmlOrder_iLang);
            RootNode.AppendChild(xmlOrderNode);

            xmlOrderNode = xmlDoc.CreateElement("sLogoPath");
            xmlOrder_iLang = xmlDoc.CreateTextNode(sLogoPath);
            xmlOrderNode.AppendChild(xmlOrder_iLang);
            RootNode.AppendChild(xmlOrderNode);

            xmlOrderNode = xmlDoc.CreateElement("iLogoWidth");
            xmlOrder_iLang = xmlDoc.CreateTextNode(iLogoWidth.ToString());
            xmlOrderNode.AppendChild(xmlOrder_iLang);
            RootNode.AppendChild(xmlOrderNode);

            xmlOrderNode = xmlDoc.CreateElement("bDisplayRoomName");
            // Display flags are written inverted from the stored do-not-display fields:
            // bDoNotDisplayRoomsName true writes "0", and the same applies to credit-card details
            // below.
            xmlOrder_iLang = xmlDoc.CreateTextNode((bDoNotDisplayRoomsName == true ? "0" : "1"));
            xmlOrderNode.AppendChild(xmlOrder_iLang);
            RootNode.AppendChild(xmlOrderNode);

            xmlOrderNode = xmlDoc.CreateElement("bDoNotDisplaySigniture");
            xmlOrder_iLang = xmlDoc.CreateTextNode((bDoNotDisplaySigniture == false ? "0" : "1"));
            xmlOrderNode.AppendChild(xmlOrder_iLang);
            RootNode.AppendChild(xmlOrderNode);

            xmlOrderNode = xmlDoc.CreateElement("bDisplayCCDetails");
            xmlOrder_iLang = xmlDoc.CreateTextNode((bNotDisplayCCDetails == true ? "0" : "1"));
            xmlOrderNode.AppendChild(xmlOrder_iLang);
            RootNode.AppendChild(xmlOrderNode);

            xmlOrderNode = xmlDoc.CreateElement("bEventsNConferences");
            xmlOrder_iLang = xmlDoc.CreateTextNode((bEventsNConferences == true ? "1" : "0"));
            xmlOrderNode.AppendChild(xmlOrder_iLang);
            RootNode.AppendChild(xmlOrderNode);

            xmlOrderNode = xmlDoc.CreateElement("bDoNotDisplaySIName");
            xmlOrder_iLang = xmlDoc.CreateTextNode((bDoNotDisplaySIName == true ? "1" : "0"));
            xmlOrderNode.AppendChild(xmlOrder_iLang);
            RootNode.AppendChild(xmlOrderNode);

            xmlOrderNode = xmlDoc.CreateElement("bDisplay_BoardBase");
            xmlOrder_iLang = xmlDoc.CreateTextNode((bDisplay_BoardBase == true ? "1" : "0"));
            xmlOrderNode.AppendChild(xmlOrder_iLang);
            RootNode.AppendChild(xmlOrderNode);

            xmlOrderNode = xmlDoc.CreateElement("sdtNow");
            // The date and time text follow the current culture's short formats, joined by a
            // space. Now is called twice, so the two parts come from separate reads.
            xmlOrder_iLang = xmlDoc.CreateTextNode(EZCommon.dt.Now().ToShortDateString() + " " + EZCommon.dt.Now().ToShortTimeString());
            xmlOrderNode.AppendChild(xmlOrder_iLang);
            RootNode.AppendChild(xmlOrderNode);

            xmlOrderNode = xmlDoc.CreateElement("bNoTotals_Quotation");
            xmlOrder_iLang = xmlDoc.CreateTextNode((bNoTotals_Quotation == true ? "1" : "0"));
            xmlOrderNode.AppendChild(xmlOrder_iLang);
            RootNode.AppendChild(xmlOrderNode);

            xmlOrderNode = xmlDoc.CreateElement("bPropertyManagement");
            xmlOrder_iLang = xmlDoc.CreateTextNode(((bPropertyManagement == true) ? "1" : "0"));
            xmlOrderNode.AppendChild(xmlOrder_iLang);
            RootNode.AppendChild(xmlOrderNode);


            // Header details for the language and branch are appended last; any failure is
            // swallowed, so the elements written above remain.
            try
            {
                CItemResFormHeader cItemResFormHeader = new CItemResFormHeader(_DBInterface);
                cItemResFormHeader.LoadFromDB(Item.iItemId, iLang, iItemBranchId);
                cItemResFormHeader.sXml(ref xmlDoc, ref RootNode);
            }
            catch { }



        }

    }
}
