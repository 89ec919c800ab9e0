/*
 * Builds the header section of a reservation confirmation, booking form or voucher as XML elements
 * appended under a caller-supplied root node. ResHeader runs one fixed sequence. It resolves the
 * main, billed, contact and lead-guest clients, then writes cancellation and clerk-signature data
 * and the reservation fields. After that come the client blocks, card, remarks and custom fields,
 * then quotation or order data and the terms and bottom texts from CResTerms. Attachments, charter
 * payment lists, links, agent, advertiser, sales segment and channel policies close the section.
 * Every lookup goes through _DBInterface, and most single-row reads sit in their own try so a
 * missing row leaves a default value instead of stopping the build. Elements appear in the order
 * the steps run, and the value stored in one step (clients, segments, sub-item ids) feeds the
 * later ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using EZCommon;
using System.Globalization;

using System.Xml;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace GalvaRix {

    public abstract partial class BCReservation
    {
        /// <summary>
        /// Appends the header elements for reservation Res to RootNode. It returns true, or false
        /// when an exception reaches the outer catch; elements appended before that point stay in
        /// the document. Item supplies the item, parent, real parent and clients-item ids used as
        /// lookup keys, and iItemBranchId selects the branch sales segment. iLang picks
        /// translations and custom-field names, a positive iReservationLineId lets the first
        /// sub-item's client become the main client, Params carries extended-signature and payment
        /// options, and eResFormType decides whether contact and agent records are loaded.
        /// </summary>
        private bool ResHeader( ref XmlDocument xmlDoc, ref  System.Xml.XmlElement RootNode , CWhoAmI Item , short iItemBranchId , short iLang, BCReservation Res , 
                            int iReservationLineId , ResConfirmationParams Params,eResFormType_t eResFormType)
        {
            // Only the outer catch sets this to false; every inner catch leaves it untouched, so
            // partial output with a true result is possible.
            bool blnSuccess = true;
            try
            {

                // Client is the main reservation client and is always filled. The nullable ones
                // are filled only on certain paths and later decide which client blocks appear:
                // Client1 from Res.iContactId, MyClient from the agent row, ClientBill copied from
                // MyClient for agent type 1, and AgentContact from Res.iAgentContact. ClientToShow
                // is the lead guest, and AgentClient is a cursor reused for whichever block is
                // being written.
                BCClient Client;
                BCClient Client1 = null;
                BCClient ClientToShow = null;
                BCClient ClientBill = null;
                BCClient AgentClient = null;
                BCClient AgentContact = null;
                BCClient MyClient = null;
                int 	iClientId;
                // Client id taken from the agent row; it stays 0 when no agent row was read and is
                // reused near the end to resolve the agent name.
                int 	iAgentSubClientId = 0;
                
                XmlElement			Header;
                XmlElement			Line;
                XmlElement			ClerkSigLine;
                XmlElement			ClientHeader;
                XmlElement			SubLine;
                XmlText				Text;
                DataSet				dsTexts;
                
                // Grouped sub-item ids passed to each CResTerms.GetValues call below.
                List<int> lstValidSubItemIds = new List<int>();

                // Set only when at least one signature line is written; it drives the
                // bUseClerkSignature flag.
                bool blnUseClerkSignature;
                string sClerkName, sMail;
                string[] sLines;
                int i;
                System.Text.StringBuilder sb;
                // Main client choice. A single reservation line (iReservationLineId > 0) whose
                // first sub-item carries its own client uses that client. Booking and voucher
                // forms use the reservation client. Other form types also use the reservation
                // client but additionally load the contact and agent records that later add extra
                // client blocks. The line test comes first, so on a booking form a line with its
                // own client still wins.
                if (iReservationLineId > 0 && Res.lstSubItems[0].iClientId > 0)
                {
                    iClientId = Res.lstSubItems[0].iClientId;
                }
                else if (eResFormType == eResFormType_t.Booking)
                {
                    iClientId = Res.iClientId;
                }
                else if (eResFormType == eResFormType_t.Voucher)
                {
                    iClientId = Res.iClientId;
                }
                else
                {
                    iClientId = Res.iClientId;
                    // Client1 is loaded only on this path, so the contact block and the reduced
                    // client block further down occur only for form types other than booking and
                    // voucher.
                    if (Res.iContactId > 0)
                    {
                        Client1 = new CClient();
                        Client1.Fill(_DBInterface, Item.iClientsItemId, Res.iContactId);
                    }
                    if (Res.iAgentId > 0)
                    {
                        int iAgentType = 0;
                        // The agent row supplies the agent type and the agent's own client id;
                        // when the row is missing the empty catch leaves both at 0, which the code
                        // treats as a client-type agent.
                        DataSet dsAgents = _DBInterface.dsAgents(Item.iClientsItemId, Res.iAgentId);
                        try
                        {
                            iAgentType = Convert.ToInt32(dsAgents.Tables[0].Rows[0]["iAgentType"]);
                            iAgentSubClientId = Convert.ToInt32(dsAgents.Tables[0].Rows[0]["iClientId"]);
                        }
                        catch
                        {
                            // default is client agent
                        }

                        // MyClient is filled even when iAgentSubClientId is still 0. Its sRemark
                        // later feeds the agent-client remark lines, and its sFullName supplies
                        // sAgentName.
                        MyClient = new CClient();
                        MyClient.Fill(_DBInterface, Item.iClientsItemId, iAgentSubClientId);

                        // Only agent type 1 sets ClientBill, which turns on the billed-agent block
                        // (type value "1") and, when a contact id exists, the agent contact block
                        // (type value "3").
                        if (iAgentType == 1)//Agent
                        {
                            if (Res.iAgentContact > 0)
                            {
                                AgentContact = new CClient();
                                AgentContact.Fill(_DBInterface, Item.iClientsItemId, Res.iAgentContact);
                            }
                            ClientBill = MyClient;
                        }
                    }
                }

                // Client2
                if (Res.iSecondClientId > 0)
                {
                    BCClient Client2 = new CClient();
                    Client2.Fill(_DBInterface, Item.iClientsItemId, Res.iSecondClientId);
                }

                // Filled from whichever id the branches above chose. It backs the main client
                // block and the email and address fallbacks for the lead guest, and it is the only
                // source of sID and the client remarks.
                Client = new CClient();
                Client.Fill(_DBInterface, Item.iClientsItemId, iClientId);
                // Is cancelled
                if (Res.iStatus == 0)
                {
                    // Status 0 marks a cancelled reservation. The reason is the first remark
                    // stored under BookingCancel_Reason for this order, and a missing row leaves
                    // it empty through the catch.
                    string sCancelReason = "";

                    DataSet dstblTexts = _DBInterface.dstblRemarks(Item.iItemId, etblTextRefType_t.BookingCancel_Reason, Res.iOrderId);
                    try
                    {
                        sCancelReason = dstblTexts.Tables[0].Rows[0]["sRemark"].ToString();
                    }
                    catch
                    {
                        // not found
                    }

                    if (sCancelReason == null)
                    {
                        sCancelReason = "";
                    }

                    // bCancelReason is "1" only when the reason text is non-empty; sCancelReason
                    // is written in both cases, possibly empty.
                    Header = xmlDoc.CreateElement("bCancelReason");
                    Text = xmlDoc.CreateTextNode(sCancelReason.Length>0?"1":"0");
                    Header.AppendChild(Text);
                    RootNode.AppendChild(Header);

                    Header = xmlDoc.CreateElement("sCancelReason");
                    Text = xmlDoc.CreateTextNode(sCancelReason);
                    Header.AppendChild(Text);
                    RootNode.AppendChild(Header);
                }
                // Clerk signature
                blnUseClerkSignature = false;
                // The clerk name starts empty and is filled only when the reservation has a clerk
                // id and the user row is found.
                sClerkName = "";
                if (Res.iClerkId > 0)
                {
                    // The signature text comes from two long parameters of the real parent item,
                    // keyed by clerk id: clerk 12 reads ClerkSignature_12 and ClerkSignatureB_12.
                    // Null values become empty, and the B part is appended directly to the first
                    // part, so one signature can be stored across both parameters.
                    string sValueOfClerkSignature = _DBInterface.GetParamLong(Item.iRealParentItemId, "ClerkSignature_" + Res.iClerkId.ToString());
                    string sValueOfClerkSignatureB = _DBInterface.GetParamLong(Item.iRealParentItemId, "ClerkSignatureB_" + Res.iClerkId.ToString());
                    if (sValueOfClerkSignatureB == null) sValueOfClerkSignatureB = "";
                    if (sValueOfClerkSignature == null) sValueOfClerkSignature = "";
                    sValueOfClerkSignature += sValueOfClerkSignatureB;

                    if (sValueOfClerkSignature.Length > 0)
                    {
                        sMail = "";
                        try
                        {
                            // With a signature present, the clerk's email and full name come from
                            // the user row under the real parent item, both trimmed; a missing row
                            // keeps the email empty and the name "".
                            DataSet dstblTexts = _DBInterface.dsUsers(Item.iRealParentItemId, (int)Res.iClerkId);
                            sMail = dstblTexts.Tables[0].Rows[0]["sEMailAdd"].ToString().Trim();
                            sClerkName = dstblTexts.Tables[0].Rows[0]["sFullName"].ToString().Trim();
                            if (sMail == null) sMail = "";
                        }
                        catch
                        {
                            // not found
                        }

                        // The email becomes one more signature line, placed after the configured
                        // lines.
                        if (sMail.Length > 0)
                        {
                            sValueOfClerkSignature += "~" + sMail;
                        }

                        // Newlines and '~' both separate lines. "Regards\nDesk~Front" plus an
                        // email gives four lines: Regards, Desk, Front and the email. Split keeps
                        // empty pieces, so "A~~B" writes an empty middle line.
                        sLines = sValueOfClerkSignature.Replace("\n", "~").Split(Convert.ToChar("~"));

                        for (i = 0; sLines != null && i < sLines.Length; i++)
                        {
                            // Each piece gets its own ClerkSignature element holding the text and
                            // its length. Split always returns at least one piece, so reaching
                            // this loop always sets the flag.
                            ClerkSigLine = xmlDoc.CreateElement("ClerkSignature");
                            RootNode.AppendChild(ClerkSigLine);
                            Header = xmlDoc.CreateElement("Line");
                            Text = xmlDoc.CreateTextNode(sLines[i]);
                            Header.AppendChild(Text);
                            ClerkSigLine.AppendChild(Header);

                            Header = xmlDoc.CreateElement("iLine_Len");
                            Text = xmlDoc.CreateTextNode(sLines[i].Length.ToString());
                            Header.AppendChild(Text);
                            ClerkSigLine.AppendChild(Header);

                            blnUseClerkSignature = true;
                        }
                    }
                    else
                    {
                        // Without a signature the clerk name is still looked up, but under
                        // Item.iParentItemId instead of the real parent item and without trimming.
                        try
                        {
                            DataSet dstblTexts = _DBInterface.dsUsers(Item.iParentItemId, (int)Res.iClerkId);
                            sClerkName = dstblTexts.Tables[0].Rows[0]["sFullName"].ToString();
                        }
                        catch
                        {
                            // not found
                        }
                    }
                }

                // From here the flags and identifiers are written for every reservation, cancelled
                // or not.
                Header = xmlDoc.CreateElement("bUseClerkSignature");
                Text = xmlDoc.CreateTextNode(blnUseClerkSignature ? "1" : "0");
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                Header = xmlDoc.CreateElement("sClerkName");
                Text = xmlDoc.CreateTextNode(sClerkName);
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                Header = xmlDoc.CreateElement("iItemId");
                Text = xmlDoc.CreateTextNode(Res.iItemId.ToString());
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                Header = xmlDoc.CreateElement("iOrderId");
                Text = xmlDoc.CreateTextNode(Res.iOrderId.ToString());
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                Header = xmlDoc.CreateElement("iStatus");
                Text = xmlDoc.CreateTextNode(Res.iStatus.ToString());
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                Header = xmlDoc.CreateElement("iResType");
                // iResType holds the numeric value of eResMode; the quotation price-list section
                // writes the same value again as iResMode.
                Text = xmlDoc.CreateTextNode(((int)Res.eResMode).ToString());
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                Header = xmlDoc.CreateElement("iOrderId");
                Text = xmlDoc.CreateTextNode(Res.iOrderId.ToString());
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                Header = xmlDoc.CreateElement("iLineType");
                Text = xmlDoc.CreateTextNode(((int)Res.eLineType).ToString());
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                Header = xmlDoc.CreateElement("iClerkId");
                Text = xmlDoc.CreateTextNode(Res.iClerkId.ToString());
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                Header = xmlDoc.CreateElement("sdtCreated");
                // ToShortDateString and ToShortTimeString follow the current thread culture,
                // unlike the check-in and checkout texts below, which are fixed to en-US.
                Text = xmlDoc.CreateTextNode(Res.dtCreated.ToShortDateString());
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                Header = xmlDoc.CreateElement("dtUpdate");
                Text = xmlDoc.CreateTextNode(Res.dtUpdate.ToShortDateString() + " " + Res.dtUpdate.ToShortTimeString());
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                Header = xmlDoc.CreateElement("bNotRefundable");
                // The non-refundable flag is written as "1" or "0".
                Text = xmlDoc.CreateTextNode(Res.Flags.NotRefundable == true ? "1" : "0");
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                CDateTime dt;
                DateTime d;
                // The check-in date is parsed from Res.sDate by CDateTime, and checkout is that
                // date plus iNights days. Check-in on a Monday with 3 nights gives a Thursday
                // checkout, both printed as "ddd dd MMM yyyy" with en-US day and month names. If
                // SetDate throws, none of the three date elements is written.
                try
                {
                    dt = new CDateTime();
                    dt.SetDate(Res.sDate);
                    Header = xmlDoc.CreateElement("dtDate");
                    Text = xmlDoc.CreateTextNode(dt.dtDate.ToShortDateString());
                    Header.AppendChild(Text);
                    RootNode.AppendChild(Header);

                    Header = xmlDoc.CreateElement("dtCheckin");
                    Text = xmlDoc.CreateTextNode(dt.dtDate.ToString("ddd dd MMM yyyy", new CultureInfo("en-US")));
                    Header.AppendChild(Text);
                    RootNode.AppendChild(Header);

                    Header = xmlDoc.CreateElement("dtCheckout");
                    d = dt.dtDate;
                    d = d.AddDays(Res.iNights);
                    Text = xmlDoc.CreateTextNode(d.ToString("ddd dd MMM yyyy", new CultureInfo("en-US")));
                    Header.AppendChild(Text);
                    RootNode.AppendChild(Header);
                }
                catch
                {
                }

                Header = xmlDoc.CreateElement("sNights");
                // Only exactly 1 takes the singular: 0 gives "0 nights", 1 gives "1 night", 2
                // gives "2 nights".
                Text = xmlDoc.CreateTextNode(Res.iNights == 1 ? string.Format("{0} night", Res.iNights) : string.Format("{0} nights", Res.iNights));
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                int iAdults = 0;
                int iChilds = 0;
                int iInfants = 0;
                int iSubClientId = 0;
                try
                {
                    // Guest totals are summed over all sub-items; an exception, such as a null
                    // list, is swallowed and keeps whatever was summed so far.
                    foreach (CSubItem itm in Res.lstSubItems)
                    {
                        iAdults += itm.iAdults;
                        iChilds += itm.iChilds;
                        iInfants += itm.iInfants;
                    }
                }
                catch
                {
                    // Val error
                }

                // Only non-zero parts appear, joined by single spaces: 2 adults, no children and 1
                // infant give "2 adults 1 infant". With no guests at all sGuests stays null.
                string sGuests = null;
                if (iAdults > 0)
                {
                    sGuests = iAdults == 1 ? string.Format("{0} adult", iAdults) : string.Format("{0} adults", iAdults);
                }
                if (iChilds > 0)
                {
                    if (sGuests != null)
                        sGuests += " ";
                    sGuests += iChilds == 1 ? string.Format("{0} child", iChilds) : string.Format("{0} children", iChilds);
                }
                if (iInfants > 0)
                {
                    if (sGuests != null)
                        sGuests += " ";
                    sGuests += iInfants == 1 ? string.Format("{0} infant", iInfants) : string.Format("{0} infants", iInfants);
                }

                Header = xmlDoc.CreateElement("sGuests");
                Text = xmlDoc.CreateTextNode(sGuests);
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);


                Header = xmlDoc.CreateElement("sRooms");
                // The room count is the number of sub-items; a null list prints "0".
                Text = xmlDoc.CreateTextNode(Res.lstSubItems == null ? "0" : Res.lstSubItems.Count.ToString());
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                Header = xmlDoc.CreateElement("sBooking");
                Text = xmlDoc.CreateTextNode(Res.sAgentOrderId);
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                Header = xmlDoc.CreateElement("sReceived");
                // The received time is printed with en-US names and the hh hour pattern.
                Text = xmlDoc.CreateTextNode(Res.dtReceived.ToString("ddd dd MMM yyyy hh:mm:ss", new CultureInfo("en-US")));
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);


                Header = xmlDoc.CreateElement("sLastUpdate");
                // An unset last-update time (DateTime.MinValue) falls back to the received time,
                // so sLastUpdate always carries a timestamp.
                Text = xmlDoc.CreateTextNode(Res.dtLastUpdate == DateTime.MinValue ? Res.dtReceived.ToString("ddd dd MMM yyyy hh:mm:ss", new CultureInfo("en-US")) : Res.dtLastUpdate.ToString("ddd dd MMM yyyy hh:mm:ss", new CultureInfo("en-US")));
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                Header = xmlDoc.CreateElement("sRemark");
                // sRemark carries the channel remark; the reservation's own remark is written
                // further down as Remark lines.
                Text = xmlDoc.CreateTextNode(Res.sChnlRemark);
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                //******* Guest 
                int iMaxGuestCount = 0, iGuestCount = 0;
                // Lead guest selection. For each sub-item that names a client, the guests of all
                // sub-items sharing that client are summed, and the client with the largest total
                // wins. The comparison is strict, so ties keep the first client met. Example:
                // sub-items A (2 adults), B (1 adult, 1 child), A (1 infant) give A = 3 and B = 2,
                // so A is shown. The nested loop is quadratic in the number of sub-items.
                try
                {
                    foreach (CSubItem subitm in Res.lstSubItems)
                    {
                        if (subitm.iClientId != 0)
                        {
                            iGuestCount = 0;
                            foreach (CSubItem subitm1 in Res.lstSubItems)
                            {
                                if (subitm1.iClientId == subitm.iClientId)
                                {
                                    iGuestCount += subitm1.iAdults + subitm1.iChilds + subitm1.iInfants;
                                }
                            }
                            if (iGuestCount > iMaxGuestCount)
                            {
                                iMaxGuestCount = iGuestCount;
                                iSubClientId = subitm.iClientId;
                            }
                        }
                    }
                }
                catch
                {
                    // Val error
                }

                // When no sub-item names a client, the main client is the lead guest.
                if (iSubClientId == 0)
                {
                    iSubClientId = iClientId;
                }

                // When the winner is the main client, its already-filled record is reused;
                // otherwise the guest's record is filled separately.
                if (iSubClientId == iClientId)
                {
                    ClientToShow = Client;
                }
                else
                {
                    ClientToShow = new CClient();
                    ClientToShow.Fill(_DBInterface, Item.iClientsItemId, iSubClientId);
                }

                Header = xmlDoc.CreateElement("sGuestName");
                Text = xmlDoc.CreateTextNode(ClientToShow.sFullName);
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                // The country element is written only when the country lookup returns a row;
                // otherwise it is left out entirely.
                DataSet dsCountry = _DBInterface.dsCountries(1, ClientToShow.iCountryId);
                if (dsCountry != null && dsCountry.Tables[0].Rows.Count > 0)
                {
                    Header = xmlDoc.CreateElement("sCountry");
                    Text = xmlDoc.CreateTextNode(dsCountry.Tables[0].Rows[0]["sDesc"].ToString());
                    Header.AppendChild(Text);
                    RootNode.AppendChild(Header);
                }

                // Email and address come from the lead guest and fall back to the main client when
                // the guest's value is null or empty.
                if (!string.IsNullOrEmpty(ClientToShow.sEmailAdd))
                {
                    Header = xmlDoc.CreateElement("sEmail");
                    Text = xmlDoc.CreateTextNode(ClientToShow.sEmailAdd);
                    Header.AppendChild(Text);
                    RootNode.AppendChild(Header);
                }
                else
                {
                    Header = xmlDoc.CreateElement("sEmail");
                    Text = xmlDoc.CreateTextNode(Client.sEmailAdd);
                    Header.AppendChild(Text);
                    RootNode.AppendChild(Header);
                }

                if (!string.IsNullOrEmpty(ClientToShow.sAddress))
                {
                    Header = xmlDoc.CreateElement("sAddress");
                    Text = xmlDoc.CreateTextNode(ClientToShow.sAddress);
                    Header.AppendChild(Text);
                    RootNode.AppendChild(Header);
                }
                else
                {
                    Header = xmlDoc.CreateElement("sAddress");
                    Text = xmlDoc.CreateTextNode(Client.sAddress);
                    Header.AppendChild(Text);
                    RootNode.AppendChild(Header);
                }

                // sID_Len and sID come from the main client, not the lead guest, and sID_Len holds
                // a "1"/"0" flag rather than a length.
                Header = xmlDoc.CreateElement("sID_Len");
                Text = xmlDoc.CreateTextNode(Client.sID.Length > 0 ? "1" : "0");
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                Header = xmlDoc.CreateElement("sID");
                Text = xmlDoc.CreateTextNode(Client.sID);
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                string sFooterPath = "";
                // A footer path parameter on the item sets bShowFooter to "1"; a missing parameter
                // is treated as empty.
                sFooterPath = _DBInterface.GetParamLong(Item.iItemId, "sFooterPath");
                if (sFooterPath == null) sFooterPath = "";

                Header = xmlDoc.CreateElement("bShowFooter");
                Text = xmlDoc.CreateTextNode(sFooterPath.Length > 0 ? "1" : "0");
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                Header = xmlDoc.CreateElement("sFooterPath");
                Text = xmlDoc.CreateTextNode(sFooterPath);
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                // For cancelled reservations with a cancelling clerk, the clerk's full name comes
                // from the user row under the real parent item, and dtUpdate is appended again
                // alongside it.
                if (Res.iStatus == 0 && Res.iCancelClerkId > 0)
                {
                    string sClerk = "";

                    try
                    {
                        DataSet dstblTexts = _DBInterface.dsUsers(Item.iRealParentItemId, (int)Res.iCancelClerkId);
                        sClerk = dstblTexts.Tables[0].Rows[0]["sFullName"].ToString();
                    }
                    catch
                    {
                        // not found
                    }
                    if (sClerk == null)
                    {
                        sClerk = "";
                    }
                    Header = xmlDoc.CreateElement("sCanceledClerkName");
                    Text = xmlDoc.CreateTextNode(sClerk);
                    Header.AppendChild(Text);
                    RootNode.AppendChild(Header);

                    Header = xmlDoc.CreateElement("dtUpdate");
                    Text = xmlDoc.CreateTextNode(Res.dtUpdate.ToShortDateString() + " " + Res.dtUpdate.ToShortTimeString());
                    Header.AppendChild(Text);
                    RootNode.AppendChild(Header);
                }

                // The extended signature is on when Params enables it for all reservations, or
                // when the bit for the reservation's sales segment is set in
                // iExtendedSignature_BySalesSegment, segment n testing value 2^n. Segment 3 gives
                // 8, and a mask of 10 (binary 1010) gives 8 & 10 = 8, so it is on; segment 2 gives
                // 4 & 10 = 0, so it is off. It matters only in blocks followed by a contact, where
                // it adds the bare ID line.
                bool blnExtendedSignature = Params.bExtendedSignature || (Convert.ToInt32(Math.Pow(2,Res.iSalesSegment))&Params.iExtendedSignature_BySalesSegment)>0;
                
				// sDetails is reused for every detail line. Each block resets it before building,
				// except the branch for an agent with a contact, which relies on this initial
				// empty value.
				string sDetails = "";

                // Client blocks are written as MyClient elements in this order. First come the
                // billed agent (type "1") and its contact (type "3") when present. The main client
                // (type "2") is always written, followed by the reservation contact (type "3")
                // when Client1 was loaded. Each detail goes into its own sDetails element holding
                // one sLine, and a detail is written only when its text is non-empty.
                if (ClientBill != null)
                {
                    ClientHeader = xmlDoc.CreateElement("MyClient");
                    RootNode.AppendChild(ClientHeader);
                    AgentClient = ClientBill;

                    Header = xmlDoc.CreateElement("eType_1-To_2-Client_3-Contact_4-GroupName");
                    Text = xmlDoc.CreateTextNode("1");
                    Header.AppendChild(Text);
                    ClientHeader.AppendChild(Header);

                    Header = xmlDoc.CreateElement("sName");
                    Text = xmlDoc.CreateTextNode(AgentClient.sFullName);
                    Header.AppendChild(Text);
                    ClientHeader.AppendChild(Header);

                    // Without a contact, the agent block lists phones, email, address and a
                    // translated ID line. With a contact, the phone and email lines move to the
                    // contact block, and the agent keeps only its address plus, under the extended
                    // signature, the bare ID.
                    if (AgentContact == null)
                    {

                        sDetails = "";
                        // Tel1 and Tel2 share one line joined by ", ". These fields and the
                        // address fields are read through Length, so they must be non-null; a null
                        // throws to the outer catch.
                        if (AgentClient.sTel1.Length > 0)
                        {
                            sDetails += AgentClient.sTel1;
                        }

                        if (AgentClient.sTel2.Length > 0)
                        {
                            sDetails += ", " + AgentClient.sTel2;
                        }

                        if (sDetails.Length > 0)
                        {
                            Line = xmlDoc.CreateElement("sDetails");
                            ClientHeader.AppendChild(Line);

                            Header = xmlDoc.CreateElement("sLine");
                            Text = xmlDoc.CreateTextNode(sDetails);
                            Header.AppendChild(Text);
                            Line.AppendChild(Header);
                        }

                        sDetails = "";
                        if (AgentClient.sEmailAdd.Length > 0)
                        {
                            sDetails += AgentClient.sEmailAdd;
                        }

                        if (sDetails.Length > 0)
                        {
                            Line = xmlDoc.CreateElement("sDetails");
                            ClientHeader.AppendChild(Line);

                            Header = xmlDoc.CreateElement("sLine");
                            Text = xmlDoc.CreateTextNode(sDetails);
                            Header.AppendChild(Text);
                            Line.AppendChild(Header);
                        }

                        sDetails = "";
                        // The address line joins sAddress, sAddress2 and sZipCode with ", ".
                        if (AgentClient.sAddress.Length > 0)
                        {
                            sDetails += AgentClient.sAddress;
                        }

                        if (AgentClient.sAddress2.Length > 0)
                        {
                            sDetails += ", " + AgentClient.sAddress2;
                        }

                        if (AgentClient.sZipCode.Length > 0)
                        {
                            sDetails += ", " + AgentClient.sZipCode;
                        }

                        if (sDetails.Length > 0)
                        {
                            Line = xmlDoc.CreateElement("sDetails");
                            ClientHeader.AppendChild(Line);

                            Header = xmlDoc.CreateElement("sLine");
                            Text = xmlDoc.CreateTextNode(sDetails);
                            Header.AppendChild(Text);
                            Line.AppendChild(Header);
                        }
                        // The ID line is built inside its own try, so a failing Translate drops
                        // only that line. The label comes from Translate("ID", iLang): with the
                        // translation "ID" and ID 123 the line reads "ID: 123".
                        try
                        {
                            sDetails = "";
                            if (!string.IsNullOrEmpty(AgentClient.sID))
                            {
                                sDetails = _DBInterface.Translate("ID", iLang) + ": " + AgentClient.sID;
                            }

                            if (sDetails.Length > 0)
                            {
                                Line = xmlDoc.CreateElement("sDetails");
                                ClientHeader.AppendChild(Line);

                                Header = xmlDoc.CreateElement("sLine");
                                Text = xmlDoc.CreateTextNode(sDetails);
                                Header.AppendChild(Text);
                                Line.AppendChild(Header);
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        if (AgentClient.sAddress.Length > 0)
                        {
                            sDetails += AgentClient.sAddress;
                        }

                        if (AgentClient.sAddress2.Length > 0)
                        {
                            sDetails += ", " + AgentClient.sAddress2;
                        }

                        if (AgentClient.sZipCode.Length > 0)
                        {
                            sDetails += ", " + AgentClient.sZipCode;
                        }

                        if (sDetails.Length > 0)
                        {
                            Line = xmlDoc.CreateElement("sDetails");
                            ClientHeader.AppendChild(Line);

                            Header = xmlDoc.CreateElement("sLine");
                            Text = xmlDoc.CreateTextNode(sDetails);
                            Header.AppendChild(Text);
                            Line.AppendChild(Header);
                        }

                        // The extended signature adds the ID as a bare value, without the
                        // translated label.
                        if (blnExtendedSignature && AgentClient.sID.Length > 0)
                        {
                            sDetails = AgentClient.sID;

                            if (sDetails.Length > 0)
                            {
                                Line = xmlDoc.CreateElement("sDetails");
                                ClientHeader.AppendChild(Line);

                                Header = xmlDoc.CreateElement("sLine");
                                Text = xmlDoc.CreateTextNode(sDetails);
                                Header.AppendChild(Text);
                                Line.AppendChild(Header);
                            }
                        }

                        // The contact starts a new MyClient sibling, and AgentClient is switched
                        // to AgentContact so the same detail steps read the contact's fields.
                        ClientHeader = xmlDoc.CreateElement("MyClient");
                        RootNode.AppendChild(ClientHeader);
                        AgentClient = AgentContact;

                        Header = xmlDoc.CreateElement("eType_1-To_2-Client_3-Contact_4-GroupName");
                        Text = xmlDoc.CreateTextNode("3");
                        Header.AppendChild(Text);
                        ClientHeader.AppendChild(Header);

                        Header = xmlDoc.CreateElement("sName");
                        Text = xmlDoc.CreateTextNode(AgentClient.sFullName);
                        Header.AppendChild(Text);
                        ClientHeader.AppendChild(Header);

                        sDetails = "";
                        if (AgentClient.sTel1.Length > 0)
                        {
                            sDetails += AgentClient.sTel1;
                        }

                        if (AgentClient.sTel2.Length > 0)
                        {
                            sDetails += ", " + AgentClient.sTel2;
                        }

                        if (sDetails.Length > 0)
                        {
                            Line = xmlDoc.CreateElement("sDetails");
                            ClientHeader.AppendChild(Line);

                            Header = xmlDoc.CreateElement("sLine");
                            Text = xmlDoc.CreateTextNode(sDetails);
                            Header.AppendChild(Text);
                            Line.AppendChild(Header);
                        }

                        sDetails = "";
                        if (AgentClient.sEmailAdd.Length > 0)
                        {
                            sDetails += AgentClient.sEmailAdd;
                        }

                        if (sDetails.Length > 0)
                        {
                            Line = xmlDoc.CreateElement("sDetails");
                            ClientHeader.AppendChild(Line);

                            Header = xmlDoc.CreateElement("sLine");
                            Text = xmlDoc.CreateTextNode(sDetails);
                            Header.AppendChild(Text);
                            Line.AppendChild(Header);
                        }

                        sDetails = "";
                        if (AgentClient.sAddress.Length > 0)
                        {
                            sDetails += AgentClient.sAddress;
                        }

                        if (AgentClient.sAddress2.Length > 0)
                        {
                            sDetails += ", " + AgentClient.sAddress2;
                        }

                        if (AgentClient.sZipCode.Length > 0)
                        {
                            sDetails += ", " + AgentClient.sZipCode;
                        }

                        if (sDetails.Length > 0)
                        {
                            Line = xmlDoc.CreateElement("sDetails");
                            ClientHeader.AppendChild(Line);

                            Header = xmlDoc.CreateElement("sLine");
                            Text = xmlDoc.CreateTextNode(sDetails);
                            Header.AppendChild(Text);
                            Line.AppendChild(Header);
                        }
						try
						{
                            sDetails = "";
							if (!string.IsNullOrEmpty(AgentClient.sID))
							{
								sDetails = _DBInterface.Translate("ID",iLang)+": " + AgentClient.sID;
							}

							if (sDetails.Length > 0)
							{ 
								Line = xmlDoc.CreateElement("sDetails");
								ClientHeader.AppendChild(Line);

								Header = xmlDoc.CreateElement("sLine");
								Text = xmlDoc.CreateTextNode(sDetails);
								Header.AppendChild(Text);
								Line.AppendChild(Header);
							}
						}
						catch
						{
						}
					}
                }

                // The main client block is written for every reservation, after any agent blocks.
                ClientHeader = xmlDoc.CreateElement("MyClient");
				RootNode.AppendChild(ClientHeader);
				AgentClient = Client;

				Header = xmlDoc.CreateElement("eType_1-To_2-Client_3-Contact_4-GroupName");
				Text = xmlDoc.CreateTextNode("2");
				Header.AppendChild(Text);
				ClientHeader.AppendChild(Header);

				// In group mode a non-empty group name is appended to the client's name, so client
				// "Client A" with group "Group B" prints "Client A - Group B".
				string sGroupName = AgentClient.sFullName.ToString();
				if(Res.eResMode == FormResMode_t.Group && Res.sGroupName.Length > 0)
				{
					sGroupName += " - " + Res.sGroupName;
				}
				Header = xmlDoc.CreateElement("sName");
                Text = xmlDoc.CreateTextNode(sGroupName);
				Header.AppendChild(Text);
				ClientHeader.AppendChild(Header);

				// Without a contact person, the client block carries phones, a translated fax
				// line, email, address and the labelled ID.
				if(Client1==null)
				{

					sDetails = "";
					if (AgentClient.sTel1.Length > 0)
					{
						sDetails += AgentClient.sTel1;
					}

					if (AgentClient.sTel2.Length > 0)
					{
						sDetails += ", " + AgentClient.sTel2;
					}

					if (sDetails.Length > 0)
					{
						Line = xmlDoc.CreateElement("sDetails");
						ClientHeader.AppendChild(Line);

						Header = xmlDoc.CreateElement("sLine");
						Text = xmlDoc.CreateTextNode(sDetails);
						Header.AppendChild(Text);
						Line.AppendChild(Header);
					}

					sDetails = "";
					if (AgentClient.sFax.Length > 0)
					{
                        // The fax line is labelled through Translate("Fax", iLang), e.g. "Fax:
                        // 1234" with the label "Fax".
                        sDetails = _DBInterface.Translate("Fax", iLang) + ": " + AgentClient.sFax;
					}

					if (sDetails.Length > 0)
					{
						Line = xmlDoc.CreateElement("sDetails");
						ClientHeader.AppendChild(Line);

						Header = xmlDoc.CreateElement("sLine");
						Text = xmlDoc.CreateTextNode(sDetails);
						Header.AppendChild(Text);
						Line.AppendChild(Header);
					}

					sDetails = "";
					if (AgentClient.sEmailAdd.Length > 0)
					{
						sDetails += AgentClient.sEmailAdd;
					}

					if (sDetails.Length > 0)
					{
						Line = xmlDoc.CreateElement("sDetails");
						ClientHeader.AppendChild(Line);

						Header = xmlDoc.CreateElement("sLine");
						Text = xmlDoc.CreateTextNode(sDetails);
						Header.AppendChild(Text);
						Line.AppendChild(Header);
					}

					sDetails = "";
					if (AgentClient.sAddress.Length > 0)
					{
						sDetails += AgentClient.sAddress;
					}

					// In this block the separator before sAddress2 is added only when sAddress is
					// non-empty: an empty address, address2 "B" and zip "Z" give "B, Z".
					if (AgentClient.sAddress2.Length > 0)
					{
						sDetails += ((AgentClient.sAddress.Length > 0) ? ", " : "")  + AgentClient.sAddress2;
					}

					if (AgentClient.sZipCode.Length > 0)
					{
						sDetails += ", " + AgentClient.sZipCode;
					}

					if (sDetails.Length > 0)
					{
						Line = xmlDoc.CreateElement("sDetails");
						ClientHeader.AppendChild(Line);

						Header = xmlDoc.CreateElement("sLine");
						Text = xmlDoc.CreateTextNode(sDetails);
						Header.AppendChild(Text);
						Line.AppendChild(Header);
					}
					try
					{
                        sDetails = "";
						if (!string.IsNullOrEmpty(AgentClient.sID))
						{
							sDetails = _DBInterface.Translate("ID",iLang)+": " + AgentClient.sID;
						}

						if (sDetails.Length > 0)
						{ 
							Line = xmlDoc.CreateElement("sDetails");
							ClientHeader.AppendChild(Line);

							Header = xmlDoc.CreateElement("sLine");
							Text = xmlDoc.CreateTextNode(sDetails);
							Header.AppendChild(Text);
							Line.AppendChild(Header);
						}
					}
					catch
					{
					}
				}
				else
				{
					// With a contact person, the client block keeps only the address and, under
					// the extended signature, the bare ID; phones, email and the labelled ID go to
					// the contact block below.
					sDetails = "";
					if (AgentClient.sAddress.Length > 0)
					{
						sDetails += AgentClient.sAddress;
					}

					if (AgentClient.sAddress2.Length > 0)
					{
						sDetails += ", " + AgentClient.sAddress2;
					}

					if (AgentClient.sZipCode.Length > 0)
					{
						sDetails += ", " + AgentClient.sZipCode;
					}

					if (sDetails.Length > 0)
					{
						Line = xmlDoc.CreateElement("sDetails");
						ClientHeader.AppendChild(Line);

						Header = xmlDoc.CreateElement("sLine");
						Text = xmlDoc.CreateTextNode(sDetails);
						Header.AppendChild(Text);
						Line.AppendChild(Header);
					}

					if (blnExtendedSignature && AgentClient.sID.Length > 0)
					{
						sDetails =   AgentClient.sID;
						
						if (sDetails.Length > 0)
						{ 
							Line = xmlDoc.CreateElement("sDetails");
							ClientHeader.AppendChild(Line);

							Header = xmlDoc.CreateElement("sLine");
							Text = xmlDoc.CreateTextNode(sDetails);
							Header.AppendChild(Text);
							Line.AppendChild(Header);
						}
					}

					//*******Client1
					ClientHeader = xmlDoc.CreateElement("MyClient");
                    RootNode.AppendChild(ClientHeader);
                    AgentClient = Client1;

                    Header = xmlDoc.CreateElement("eType_1-To_2-Client_3-Contact_4-GroupName");
					Text = xmlDoc.CreateTextNode("3");
					Header.AppendChild(Text);
					ClientHeader.AppendChild(Header);

					Header = xmlDoc.CreateElement("sName");
					Text = xmlDoc.CreateTextNode(AgentClient.sFullName); 
					Header.AppendChild(Text);
					ClientHeader.AppendChild(Header);

					sDetails = "";
					if (AgentClient.sTel1.Length > 0)
					{
						sDetails += AgentClient.sTel1;
					}

					if (AgentClient.sTel2.Length > 0)
					{
						sDetails += ", " + AgentClient.sTel2;
					}

					if (sDetails.Length > 0)
					{ 
						Line = xmlDoc.CreateElement("sDetails");
						ClientHeader.AppendChild(Line);

						Header = xmlDoc.CreateElement("sLine");
						Text = xmlDoc.CreateTextNode(sDetails);
						Header.AppendChild(Text);
						Line.AppendChild(Header);
					}

					sDetails = "";
					if (AgentClient.sEmailAdd.Length > 0)
					{
						sDetails += AgentClient.sEmailAdd;
					}

					if (sDetails.Length > 0)
					{ 
						Line = xmlDoc.CreateElement("sDetails");
						ClientHeader.AppendChild(Line);

						Header = xmlDoc.CreateElement("sLine");
						Text = xmlDoc.CreateTextNode(sDetails);
						Header.AppendChild(Text);
						Line.AppendChild(Header);
					}

					sDetails = "";
					if (AgentClient.sAddress.Length > 0)
					{
						sDetails += AgentClient.sAddress;
					}

					if (AgentClient.sAddress2.Length > 0)
					{
						sDetails += ", " + AgentClient.sAddress2;
					}

					if (AgentClient.sZipCode.Length > 0)
					{
						sDetails += ", " + AgentClient.sZipCode;
					}

					if (sDetails.Length > 0)
					{ 
						Line = xmlDoc.CreateElement("sDetails");
						ClientHeader.AppendChild(Line);

						Header = xmlDoc.CreateElement("sLine");
						Text = xmlDoc.CreateTextNode(sDetails);
						Header.AppendChild(Text);
						Line.AppendChild(Header);
					}
					try
					{
                        sDetails = "";
						if (!string.IsNullOrEmpty(AgentClient.sID))
						{
							sDetails = _DBInterface.Translate("ID",iLang)+": " + AgentClient.sID;
						}

						if (sDetails.Length > 0)
						{ 
							Line = xmlDoc.CreateElement("sDetails");
							ClientHeader.AppendChild(Line);

							Header = xmlDoc.CreateElement("sLine");
							Text = xmlDoc.CreateTextNode(sDetails);
							Header.AppendChild(Text);
							Line.AppendChild(Header);
						}
					}
					catch
					{
					}
                }

                // CreditCard is always appended, and it stays empty when the reservation has no
                // stored card string.
                Line = xmlDoc.CreateElement("CreditCard");
                RootNode.AppendChild(Line);
                if (Res.sCCard.Length > 0)
                {
                    // The card string is parsed by CCard.FromString; any exception while writing
                    // the children drops the remaining card elements but keeps the empty or partly
                    // filled CreditCard element.
                    CCard CCard = new CCard();
                    CCard.FromString(Res.sCCard);
                    try
                    {
                        Header = xmlDoc.CreateElement("CCType");
                        Text = xmlDoc.CreateTextNode(CCard.iCardType.ToString());
                        Header.AppendChild(Text);
                        Line.AppendChild(Header);

                        // When the decoded number is longer than four characters, only "**" and
                        // its last four characters are written: a decoded number ending in 4321
                        // prints "**4321".
                        if (CStr.DeCode_CreditCardNo(CCard.sCardNo).Length > 4)
                        {
                            Header = xmlDoc.CreateElement("CCNo");
                            Text = xmlDoc.CreateTextNode("**" + CStr.DeCode_CreditCardNo(CCard.sCardNo).Substring(CStr.DeCode_CreditCardNo(CCard.sCardNo).Length - 4));
                            Header.AppendChild(Text);
                            Line.AppendChild(Header);
                        }
                        else
                        {
                            Header = xmlDoc.CreateElement("CCNo");
                            Text = xmlDoc.CreateTextNode(CCard.sCardNo);
                            Header.AppendChild(Text);
                            Line.AppendChild(Header);
                        }

                        Header = xmlDoc.CreateElement("CCExp");
                        Text = xmlDoc.CreateTextNode(CCard.sExp);
                        Header.AppendChild(Text);
                        Line.AppendChild(Header);

                        Header = xmlDoc.CreateElement("CCHolderId");
                        Text = xmlDoc.CreateTextNode(CCard.sID);
                        Header.AppendChild(Text);
                        Line.AppendChild(Header);

                        Header = xmlDoc.CreateElement("CCCvv");
                        // The CVV value is never printed; the element holds "***" when a CVV
                        // exists and is empty otherwise.
                        Text = xmlDoc.CreateTextNode(CCard.sCVV.Length > 0 ? "***" : "");
                        Header.AppendChild(Text);
                        Line.AppendChild(Header);
                    }
                    catch (Exception)
                    {
                    }
                }

                // Each remark block below uses the same steps. The text is split on newline or
                // '~', each piece is trimmed, and one element with a Line child is written per
                // piece, empty pieces included. Reservation remarks give Remark, private remarks
                // sPrivateRemark, main-client remarks sClientRemark, agent-client remarks
                // sAgentClientRemark and check-in times sCheckinTime.
                string[] sRemarks = null;
                if (Res.sRemark.Length > 0)
                {
                    sRemarks = Res.sRemark.Replace("\n", "~").Split(Convert.ToChar("~"));
                    for (int i11 = 0; sRemarks != null && i11 < sRemarks.Length; i11++)
                    {
                        Header = xmlDoc.CreateElement("Remark");
                        RootNode.AppendChild(Header);

                        Line = xmlDoc.CreateElement("Line");
                        Text = xmlDoc.CreateTextNode(sRemarks[i11].Trim());
                        Line.AppendChild(Text);
                        Header.AppendChild(Line);
                    }
                }

                // iRemark_Len is the raw remark length before splitting and trimming, and it is
                // written even when the length is 0.
                Header = xmlDoc.CreateElement("iRemark_Len");
                Text = xmlDoc.CreateTextNode(Res.sRemark.Length.ToString());
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                // The private remark, the main client's remark and the check-in time are read
                // through Length and must be non-null.
                if (Res.sPrivateRemark.Length > 0)
                {
                    sRemarks = Res.sPrivateRemark.Replace("\n", "~").Split(Convert.ToChar("~"));
                    for (int i2 = 0; sRemarks != null && i2 < sRemarks.Length; i2++)
                    {
                        Header = xmlDoc.CreateElement("sPrivateRemark");
                        RootNode.AppendChild(Header);

                        Line = xmlDoc.CreateElement("Line");
                        Text = xmlDoc.CreateTextNode(sRemarks[i2].Trim());
                        Line.AppendChild(Text);
                        Header.AppendChild(Line);
                    }
                }

                if (Client.sRemark.Length > 0)
                {
                    sRemarks = Client.sRemark.Replace("\n", "~").Split(Convert.ToChar("~"));
                    for (int i3 = 0; sRemarks != null && i3 < sRemarks.Length; i3++)
                    {
                        Header = xmlDoc.CreateElement("sClientRemark");
                        RootNode.AppendChild(Header);

                        Line = xmlDoc.CreateElement("Line");
                        Text = xmlDoc.CreateTextNode(sRemarks[i3].Trim());
                        Line.AppendChild(Text);
                        Header.AppendChild(Line);
                    }
                }

                // The agent-client remark is written only when MyClient was loaded and its remark
                // is non-empty. Its raw length is written first as iAgentClientRemark_Len.
                if (MyClient != null && MyClient.sRemark != null && MyClient.sRemark.Length > 0)
                {
                    Header = xmlDoc.CreateElement("iAgentClientRemark_Len");
                    Text = xmlDoc.CreateTextNode(MyClient.sRemark.Length.ToString());
                    Header.AppendChild(Text);
                    RootNode.AppendChild(Header);

                    sRemarks = MyClient.sRemark.Replace("\n", "~").Split(Convert.ToChar("~"));
                    for (int i3 = 0; sRemarks != null && i3 < sRemarks.Length; i3++)
                    {
                        Header = xmlDoc.CreateElement("sAgentClientRemark");
                        RootNode.AppendChild(Header);

                        Line = xmlDoc.CreateElement("Line");
                        Text = xmlDoc.CreateTextNode(sRemarks[i3].Trim());
                        Line.AppendChild(Text);
                        Header.AppendChild(Line);
                    }
                }

                if (Res.sCheckinTime.Length > 0)
                {
                    sRemarks = Res.sCheckinTime.Replace("\n", "~").Split(Convert.ToChar("~"));
                    for (int i4 = 0; sRemarks != null && i4 < sRemarks.Length; i4++)
                    {
                        Header = xmlDoc.CreateElement("sCheckinTime");
                        RootNode.AppendChild(Header);

                        Line = xmlDoc.CreateElement("Line");
                        Text = xmlDoc.CreateTextNode(sRemarks[i4].Trim());
                        Line.AppendChild(Text);
                        Header.AppendChild(Line);
                    }
                }

                // Custom fields 0, 1 and 2 follow the same steps, each inside its own try, and a
                // value of 0 or less writes nothing. For iLang 1 the display name comes first from
                // CustField_Name_1_n and falls back to CustField_Name_n when that is null or
                // empty; other languages read CustField_Name_n directly. The value's text is the
                // long description from status list CustFieldn under the class member iItemId, and
                // a missing row leaves sValue empty.
                int selfCustField0 = 0;
                try
                {
                    selfCustField0 = Res.iSelfCustFld_0;
                    if (selfCustField0 > 0)
                    {
                        string p_sFieldName = "";
                        //iLang = 0/1
                        if (iLang == 1)
                        {
                            p_sFieldName = _DBInterface.GetParam(Item.iItemId, "CustField_Name_1_0");
                        }

                        if (p_sFieldName == null || p_sFieldName == "")
                        {
                            p_sFieldName = _DBInterface.GetParam(Item.iItemId, "CustField_Name_0");
                        }

                        Header = xmlDoc.CreateElement("CustField");
                        RootNode.AppendChild(Header);

                        Line = xmlDoc.CreateElement("sFieldName");
                        Text = xmlDoc.CreateTextNode(p_sFieldName);
                        Line.AppendChild(Text);
                        Header.AppendChild(Line);

                        DataSet ds = _DBInterface.dstblStatus(iItemId, "CustField0", selfCustField0);
                        string p_sValue = "";
                        try
                        {
                            p_sValue = ds.Tables[0].Rows[0]["sLongDesc"].ToString();
                        }
                        catch { }
                        Line = xmlDoc.CreateElement("sValue");
                        Text = xmlDoc.CreateTextNode(p_sValue);
                        Line.AppendChild(Text);
                        Header.AppendChild(Line);
                    }
                }
                catch
                {
                }

                int selfCustField1 = 0;
                try
                {
                    // Same steps as field 0, using suffix 1 for the parameter names and status
                    // list.
                    selfCustField1 = Res.iSelfCustFld_1;
                    if (selfCustField1 > 0)
                    {
                        string p_sFieldName = "";
                        //iLang = 0/1
                        if (iLang == 1)
                        {
                            p_sFieldName = _DBInterface.GetParam(Item.iItemId, "CustField_Name_1_1");
                        }

                        if (p_sFieldName == null || p_sFieldName == "")
                        {
                            p_sFieldName = _DBInterface.GetParam(Item.iItemId, "CustField_Name_1");
                        }

                        Header = xmlDoc.CreateElement("CustField");
                        RootNode.AppendChild(Header);

                        Line = xmlDoc.CreateElement("sFieldName");
                        Text = xmlDoc.CreateTextNode(p_sFieldName);
                        Line.AppendChild(Text);
                        Header.AppendChild(Line);

                        DataSet ds = _DBInterface.dstblStatus(iItemId, "CustField1", selfCustField1);
                        string p_sValue = "";
                        try
                        {
                            p_sValue = ds.Tables[0].Rows[0]["sLongDesc"].ToString();
                        }
                        catch { }
                        Line = xmlDoc.CreateElement("sValue");
                        Text = xmlDoc.CreateTextNode(p_sValue);
                        Line.AppendChild(Text);
                        Header.AppendChild(Line);
                    }
                }
                catch
                {
                }

                int selfCustField2 = 0;
                try
                {
                    // Same steps as field 0, using suffix 2 for the parameter names and status
                    // list.
                    selfCustField2 = Res.iSelfCustFld_2;
                    if (selfCustField2 > 0)
                    {
                        string p_sFieldName = "";
                        //iLang = 0/1
                        if (iLang == 1)
                        {
                            p_sFieldName = _DBInterface.GetParam(Item.iItemId, "CustField_Name_1_2");
                        }

                        if (p_sFieldName == null || p_sFieldName == "")
                        {
                            p_sFieldName = _DBInterface.GetParam(Item.iItemId, "CustField_Name_2");
                        }

                        Header = xmlDoc.CreateElement("CustField");
                        RootNode.AppendChild(Header);

                        Line = xmlDoc.CreateElement("sFieldName");
                        Text = xmlDoc.CreateTextNode(p_sFieldName);
                        Line.AppendChild(Text);
                        Header.AppendChild(Line);

                        DataSet ds = _DBInterface.dstblStatus(iItemId, "CustField2", selfCustField2);
                        string p_sValue = "";
                        try
                        {
                            p_sValue = ds.Tables[0].Rows[0]["sLongDesc"].ToString();
                        }
                        catch { }
                        Line = xmlDoc.CreateElement("sValue");
                        Text = xmlDoc.CreateTextNode(p_sValue);
                        Line.AppendChild(Text);
                        Header.AppendChild(Line);

                    }
                }
                catch
                {
                }

                sb = new System.Text.StringBuilder();

                // The quotation price list applies only to quotation-mode lines whose item
                // parameter bEventsNConferences equals "True", the text of true.ToString().
                if (Res.eLineType == eOrderLineType_t.QuotationResMode)
                {
                    string sbParam = _DBInterface.GetParam(Res.iItemId, "bEventsNConferences");
                    if (sbParam == true.ToString())
                    {
                        CtblTextLine tblTextLn = new CtblTextLine(_DBInterface);
                        tblTextLn.etblTextRefType = etblTextRefType_t.InnerQuotationReservationMode_PriceList;
                        tblTextLn.iItemId = Res.iItemId;
                        tblTextLn.iRefId = Res.iOrderId;
                        tblTextLn.LoadFromDB();
                        // The saved list is read by reference type
                        // InnerQuotationReservationMode_PriceList and order id. Text made only of
                        // '~' counts as empty and writes nothing, while parsed text with no lines
                        // writes bQutationPriceList "0".
                        if (tblTextLn.sText != null && tblTextLn.sText.Replace("~", "").Length > 0)
                        {
                            CManualResPrice_List lLst = new CManualResPrice_List();
                            lLst.lst = new ArrayList();
                            lLst.FromString(tblTextLn.sText);
                            if (lLst.lst.Count > 0)
                            {
                                sb.Append("<bQutationPriceList>1</bQutationPriceList>");

                                Header = xmlDoc.CreateElement("bQutationPriceList");
                                Text = xmlDoc.CreateTextNode("1");
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                for (int iPrice = 0; iPrice < lLst.lst.Count; iPrice++)
                                {
                                    // Each price line looks up its description in status list
                                    // QutationResPriceList by its iDesc value; a missing row gives
                                    // an empty sDesc, and cPrice is written with default ToString
                                    // formatting.
                                    CManualResPrice_Line lLine = (CManualResPrice_Line)lLst.lst[iPrice];

                                    DataSet ds = _DBInterface.dstblStatus(iItemId, "QutationResPriceList", (int)lLine.iDesc);

                                    string p_sText = "";
                                    try
                                    {
                                        p_sText = ds.Tables[0].Rows[0]["sLongDesc"].ToString();
                                    }
                                    catch { }

                                    if (p_sText == null) p_sText = "";

                                    Header = xmlDoc.CreateElement("QutationPriceList");
                                    RootNode.AppendChild(Header);

                                    Line = xmlDoc.CreateElement("cPrice");
                                    Text = xmlDoc.CreateTextNode(lLine.cPrice.ToString());
                                    Line.AppendChild(Text);
                                    Header.AppendChild(Line);

                                    Line = xmlDoc.CreateElement("sDesc");
                                    Text = xmlDoc.CreateTextNode(p_sText.Trim());
                                    Line.AppendChild(Text);
                                    Header.AppendChild(Line);
                                }

                                Header = xmlDoc.CreateElement("sGroupName");
                                Text = xmlDoc.CreateTextNode(lLst.sGroupName);
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                // Each _Len element holds the length of the matching list remark,
                                // so 0 marks an absent remark; these remark strings are read
                                // through Length and must be non-null.
                                Header = xmlDoc.CreateElement("iGroupName_Len");
                                Text = xmlDoc.CreateTextNode(lLst.sGroupName.Length.ToString());
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                Header = xmlDoc.CreateElement("sBoardRemark");
                                Text = xmlDoc.CreateTextNode(lLst.sBoardRemark);
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                Header = xmlDoc.CreateElement("iBoardRemark_Len");
                                Text = xmlDoc.CreateTextNode(lLst.sBoardRemark.Length.ToString());
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                Header = xmlDoc.CreateElement("iBoardBase");
                                Text = xmlDoc.CreateTextNode(Res.iBoardBase.ToString());
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                Header = xmlDoc.CreateElement("iResMode");
                                Text = xmlDoc.CreateTextNode(((int)Res.eResMode).ToString());
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                Header = xmlDoc.CreateElement("sLinaRemark");
                                Text = xmlDoc.CreateTextNode(lLst.sLinaRemark);
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                Header = xmlDoc.CreateElement("iLinaRemark_Len");
                                Text = xmlDoc.CreateTextNode(lLst.sLinaRemark.Length.ToString());
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                Header = xmlDoc.CreateElement("sRoomsCountRemark");
                                Text = xmlDoc.CreateTextNode(lLst.sRoomsCountRemark);
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                Header = xmlDoc.CreateElement("iRoomsCountRemark_Len");
                                Text = xmlDoc.CreateTextNode(lLst.sRoomsCountRemark.Length.ToString());
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                Header = xmlDoc.CreateElement("sGuestCountRemark");
                                Text = xmlDoc.CreateTextNode(lLst.sGuestCountRemark);
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                Header = xmlDoc.CreateElement("iGuestCountRemark_Len");
                                Text = xmlDoc.CreateTextNode(lLst.sGuestCountRemark.Length.ToString());
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                // iRooms repeats the sub-item count already written as sRooms.
                                Header = xmlDoc.CreateElement("iRooms");
                                Text = xmlDoc.CreateTextNode(Res.lstSubItems.Count.ToString());
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                Header = xmlDoc.CreateElement("iTariffType");
                                Text = xmlDoc.CreateTextNode(((int)Res.eTariffType).ToString());
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                // Stay period over all sub-items: startdate tracks the earliest
                                // dtStart and enddate the earliest dtEnd, both seeded from the
                                // first sub-item. Nights are the day difference plus 1, and sdtEnd
                                // is enddate plus one day. Start on day 10 and end on day 12 give
                                // 2 days, so iNights is 3 and sdtEnd is day 13. The guest totals
                                // are recounted here, replacing the earlier sums.
                                DateTime startdate = System.DateTime.Now;
                                DateTime enddate = System.DateTime.Now;
                                int iNights = 0;
                                iChilds = iAdults = iInfants = 0;
                                int i11;
                                for (i11 = 0; i11 < Res.lstSubItems.Count; i11++)
                                {
                                    CSubItem s = Res.lstSubItems[i11];

                                    if (i11 == 0)
                                    {
                                        startdate = s.dtStart;
                                        enddate = s.dtEnd;
                                    }
                                    iAdults += s.iAdults;
                                    iChilds += s.iChilds;
                                    iInfants += s.iInfants;

                                    if (s.dtStart < startdate)
                                    {
                                        startdate = s.dtStart;
                                    }

                                    if (enddate > s.dtEnd)
                                    {
                                        enddate = s.dtEnd;
                                    }
                                }
                                TimeSpan ts = enddate - startdate;
                                iNights = ts.Days + 1;

                                Header = xmlDoc.CreateElement("sCheckInTime");
                                Text = xmlDoc.CreateTextNode(startdate.ToShortDateString());
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                Header = xmlDoc.CreateElement("sdtEnd");
                                Text = xmlDoc.CreateTextNode(enddate.AddDays(1).ToShortDateString());
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                Header = xmlDoc.CreateElement("iNights");
                                Text = xmlDoc.CreateTextNode(iNights.ToString());
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                Header = xmlDoc.CreateElement("iAdults");
                                Text = xmlDoc.CreateTextNode(iAdults.ToString());
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                Header = xmlDoc.CreateElement("iChilds");
                                Text = xmlDoc.CreateTextNode(iChilds.ToString());
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);

                                Header = xmlDoc.CreateElement("iInfants");
                                Text = xmlDoc.CreateTextNode(iInfants.ToString());
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);
                            }
                            else
                            {
                                Header = xmlDoc.CreateElement("bQutationPriceList");
                                Text = xmlDoc.CreateTextNode("0");
                                Header.AppendChild(Text);
                                RootNode.AppendChild(Header);
                            }
                        }
                    }
                }

                // Order lines look up their source quotation through the QuotationOrderId join,
                // keyed by this order as the right id. A missing row leaves iQuotationOrderId at
                // 0, which is still written.
                if (Res.eLineType == eOrderLineType_t.Order)
                {
                    int iQuotationOrderId = 0;
                    DataView dv = _DBInterface.dvTblJoin_ByRightId(iItemId, eJoinType_t.Tbl_IdToTbl_Id_QuotationOrderId, Res.iOrderId);
                    try
                    {
                        iQuotationOrderId = Convert.ToInt32(dv[0]["iLeftId"]);
                    }
                    catch
                    {
                        // not a quote
                    }

                    Header = xmlDoc.CreateElement("iQuotationOrderId");
                    Text = xmlDoc.CreateTextNode(iQuotationOrderId.ToString());
                    Header.AppendChild(Text);
                    RootNode.AppendChild(Header);
                }

                Int16 iMarketingLineId = 0;
                string sMarketingDesc = "";
                try
                {
                    iMarketingLineId = Res.iMarketingLineId;
                }
                catch
                {
                    // ValErr
                }

                // The marketing description is looked up only for a positive line id. A missing
                // row leaves it empty, but sMarketingDesc is still written.
                if (iMarketingLineId > 0)
                {
                    DataView dv = _DBInterface.MarketingHeader(Item.iParentItemId, iMarketingLineId);
                    try
                    {
                        sMarketingDesc = dv[0]["sDesc"].ToString();
                    }
                    catch
                    {
                        // ignore
                    }
                    
                    Header = xmlDoc.CreateElement("sMarketingDesc");
                    Text = xmlDoc.CreateTextNode(sMarketingDesc);
                    Header.AppendChild(Text);
                    RootNode.AppendChild(Header);
                }
                // ---------------------
                CResTerms objResTerms = null;
                // If CResTerms cannot be created or filled, objResTerms may be left null or
                // unfilled, and the terms queries below run with it as it is.
                try
                {
                    objResTerms = new CResTerms(_DBInterface);
                    objResTerms.Fill(Item.iItemId);
                }
                catch
                {
                    // ignore
                }

                // Term filter inputs: manual-quotation mode, whether any coupon is present,
                // whether the reservation has any agent, and whether the agent id is 254.
                bool bManualQuotation = Res.eResMode == FormResMode_t.ManualQuotation;
                bool bvCoupon = false;

                bool bIsClub = false, bIsRomO = false;
                // The coupon search stops at the first coupon found on a sub-item, on one of its
                // extras, or on the reservation's own extras.
                for (int i3 = 0; !bvCoupon && (Res.lstSubItems != null && i3 < Res.lstSubItems.Count); i3++)
                {
                    bvCoupon = Res.lstSubItems[i3].bCoupon;
                    for (int j31 = 0; !bvCoupon && j31 < Res.lstSubItems[i3].lstAdds.Count; j31++)
                    {
                        bvCoupon = Res.lstSubItems[i3].lstAdds[j31].bCoupon;
                    }
                }
                for (int i3 = 0; !bvCoupon && (Res.lstAdds != null && i3 < Res.lstAdds.Count); i3++)
                {
                    bvCoupon = Res.lstAdds[i3].bCoupon;
                }

                bIsClub = Res.iAgentId > 0;
                bIsRomO = Res.iAgentId == 254;

                bool blnResTermsExist = false;
                int i1;
                int iSalesSegment = 0;
                List<BCResTermsSetting> lstSettings = null;
                /******************************** TermsAndConditions ********************************/
                try
                {
                    try
                    {
                        bool bolPayAcording2SelectedInstallment = Convert.ToBoolean(_DBInterface.GetParam(Item.iItemId, "CustField_bActive_0"));
                    }
                    catch
                    {
                        // ValErr
                    }

                    dsTexts = new DataSet("myDataSet");
                    DataTable dtClientOrderAccount = dsTexts.Tables.Add("ResTerms");
                    dtClientOrderAccount.Columns.Add("iTermId", typeof(System.Int32));
                    dtClientOrderAccount.Columns.Add("sTermHeader", typeof(System.String));
                    dtClientOrderAccount.Columns.Add("sTermLines", typeof(System.String));

                    // A given branch supplies a sales segment from its iFlag column; without a
                    // branch it stays 0. Both this branch value and Res.iSalesSegment are passed
                    // to every GetValues call.
                    if (iItemBranchId > 0)
                    {
                        try
                        {
                            iSalesSegment = Convert.ToInt32(_DBInterface.dvItemBranches(iItemId, iItemBranchId)[0]["iFlag"]);
                        }
                        catch
                        {
                            // ValErr
                        }
                    }

                    for (i1 = 0; Res.lstSubItems_GroupBy != null && i1 < Res.lstSubItems_GroupBy.Count; i1++)
                    {
                        lstValidSubItemIds.Add(Res.lstSubItems_GroupBy[i1].iSubItemId);
                    }

                    // CalcTable settings supply the reservation terms. Each setting is cast to
                    // CResTermsSetting_ResTermText, so a setting of another type throws into this
                    // section's catch and stops the remaining terms.
                    lstSettings =
                        objResTerms.GetValues(Item.iItemId,
                            iItemBranchId,
                            Item.iClientsItemId/*CA*/,
                            iLang,
                            eResTermsSettings_LineType_t.CalcTable,
                            iSalesSegment,
                            Res.eLineType,
                            bManualQuotation,
                            bvCoupon,
                            bIsClub,
                            bIsRomO,
                            Res.iSalesSegment,
                            Res.iSelfCustFld_0,
                            lstValidSubItemIds,
                            Res.lstDistinctExtras);

                    for (int i2 = 0; i2 < lstSettings.Count; i2++)
                    {
                        BCResTermsSetting csSettingValue = lstSettings[i2];
                        string sTermHeader = ((CResTermsSetting_ResTermText)csSettingValue).sHeader;

                        if (sTermHeader == null)
                        {
                            sTermHeader = "";
                        }

                        sTermHeader = sTermHeader.Trim();
                        string sTermLines = ((CResTermsSetting_ResTermText)csSettingValue).sBody;

                        if (sTermLines == null)
                        {
                            sTermLines = "";
                        }
                        sTermLines = sTermLines.Trim();

                        // Settings whose header and body are both empty after trimming are
                        // skipped, but iTermId keeps the setting index i2, so ids can have gaps:
                        // writing settings 0 and 2 gives ids 0 and 2.
                        if ((sTermHeader.Length > 0) || (sTermLines.Length > 0))
                        {
                            blnResTermsExist = true;

                            Line = xmlDoc.CreateElement("ResTerms");
                            RootNode.AppendChild(Line);

                            Header = xmlDoc.CreateElement("iTermId");
                            Text = xmlDoc.CreateTextNode(i2.ToString());
                            Header.AppendChild(Text);
                            Line.AppendChild(Header);

                            Header = xmlDoc.CreateElement("bTermHeaderIsEmpty");
                            // bTermHeaderIsEmpty is "1" when only body lines exist.
                            Text = xmlDoc.CreateTextNode((sTermHeader.Length == 0 ? "1" : "0"));
                            Header.AppendChild(Text);
                            Line.AppendChild(Header);

                            Header = xmlDoc.CreateElement("sTermHeader");
                            Text = xmlDoc.CreateTextNode(sTermHeader);
                            Header.AppendChild(Text);
                            Line.AppendChild(Header);

                            // Body lines split on newline or '~' like the remarks, but each line
                            // is written untrimmed and carries its position j3, empty lines
                            // included.
                            sTermLines = sTermLines.Replace("\n", "~");
                            string[] sLines11 = sTermLines.Split(Convert.ToChar("~"));
                            for (int j3 = 0; j3 < sLines11.Length; j3++)
                            {
                                try
                                {
                                    SubLine = xmlDoc.CreateElement("sTermLines");
                                    Line.AppendChild(SubLine);

                                    // Lines containing "*Lnk*" become links. The marker is removed
                                    // and the last ';' splits the target from the text, so
                                    // "*Lnk*A;B;C" yields Href "A;B" and sLine "C"; without ';'
                                    // the remaining text serves as both. A failure inside keeps
                                    // the already-appended sTermLines element and drops only its
                                    // children.
                                    if (sLines11[j3].IndexOf("*Lnk*") > -1)
                                    {
                                        string sVal = sLines11[j3].Replace("*Lnk*", "");
                                        int k = sVal.LastIndexOf(";");
                                        string sBody, sHerf;
                                        if (k == -1)
                                        {
                                            sBody = sHerf = sVal;
                                        }
                                        else
                                        {
                                            sHerf = sVal.Substring(0, k);
                                            sBody = sVal.Substring(k + 1);
                                        }

                                        Header = xmlDoc.CreateElement("sLineType");
                                        Text = xmlDoc.CreateTextNode("Lnk");
                                        Header.AppendChild(Text);
                                        SubLine.AppendChild(Header);

                                        Header = xmlDoc.CreateElement("iLineIndex");
                                        Text = xmlDoc.CreateTextNode(j3.ToString());
                                        Header.AppendChild(Text);
                                        SubLine.AppendChild(Header);

                                        Header = xmlDoc.CreateElement("Href");
                                        Text = xmlDoc.CreateTextNode(sHerf);
                                        Header.AppendChild(Text);
                                        SubLine.AppendChild(Header);

                                        Header = xmlDoc.CreateElement("sLine");
                                        Text = xmlDoc.CreateTextNode(sBody);
                                        Header.AppendChild(Text);
                                        SubLine.AppendChild(Header);

                                    }
                                    else
                                    {
                                        Header = xmlDoc.CreateElement("sLineType");
                                        Text = xmlDoc.CreateTextNode("txt");
                                        Header.AppendChild(Text);
                                        SubLine.AppendChild(Header);

                                        Header = xmlDoc.CreateElement("iLineIndex");
                                        Text = xmlDoc.CreateTextNode(j3.ToString());
                                        Header.AppendChild(Text);
                                        SubLine.AppendChild(Header);

                                        Header = xmlDoc.CreateElement("sLine");
                                        Text = xmlDoc.CreateTextNode(sLines11[j3]);
                                        Header.AppendChild(Text);
                                        SubLine.AppendChild(Header);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Additional terms apply when the item parameter bResAdditional_ReservationTerms
                // equals "True". The reference type follows the line type: Order,
                // QuotationResMode, or the inner-quotation type for anything else.
                string sResAdditionalTerms = _DBInterface.GetParam(Res.iItemId, "bResAdditional_ReservationTerms");
                if (sResAdditionalTerms == true.ToString())
                {
                    string sRemark = "", sText = "";
                    CtblRemarkLine tblRmk = new CtblRemarkLine(_DBInterface);

                    if (Res.eLineType == eOrderLineType_t.Order)
                    {
                        tblRmk.etblTextRefType = etblTextRefType_t.ReservationMode_ResTerms;
                    }
                    else if (Res.eLineType == eOrderLineType_t.QuotationResMode)
                    {
                        tblRmk.etblTextRefType = etblTextRefType_t.QuotationResMode_ResTerms;
                    }
                    else
                    {
                        tblRmk.etblTextRefType = etblTextRefType_t.InnerQuotationReservationModeResTerms;
                    }

                    tblRmk.iItemId = Res.iItemId;
                    tblRmk.iRefId = Res.iOrderId;
                    tblRmk.LoadFromDB();
                    if (tblRmk.sRemark != null && tblRmk.sRemark.Length > 0)
                    {
                        sRemark = tblRmk.sRemark;
                    }

                    CtblTextLine tblTextLn = new CtblTextLine(_DBInterface);
                    if (Res.eLineType == eOrderLineType_t.Order)
                    {
                        tblTextLn.etblTextRefType = etblTextRefType_t.ReservationMode_ResTerms;
                    }
                    else if (Res.eLineType == eOrderLineType_t.QuotationResMode)
                    {
                        tblTextLn.etblTextRefType = etblTextRefType_t.QuotationResMode_ResTerms;
                    }
                    else
                    {
                        tblTextLn.etblTextRefType = etblTextRefType_t.InnerQuotationReservationModeResTerms;
                    }
                    tblTextLn.iItemId = Res.iItemId;
                    tblTextLn.iRefId = Res.iOrderId;
                    tblTextLn.LoadFromDB();
                    if (tblTextLn.sText != null && tblTextLn.sText.Length > 0)
                    {
                        sText = tblTextLn.sText;
                    }
                    // The stored remark becomes the term header and the stored text is written
                    // whole as one sTermLines value, not split into typed lines like the
                    // calc-table terms. The term id is the fixed value 18 rather than a setting
                    // index.
                    if (sRemark.Length > 0 || sText.Length > 0)
                    {
						blnResTermsExist = true;

						Line = xmlDoc.CreateElement("ResTerms");
						RootNode.AppendChild(Line);

						Header = xmlDoc.CreateElement("iTermId");
						Text = xmlDoc.CreateTextNode("18");
						Header.AppendChild(Text);
						Line.AppendChild(Header);

						Header = xmlDoc.CreateElement("bTermHeaderIsEmpty");
						Text = xmlDoc.CreateTextNode((sRemark.Length == 0 ? "1" : "0"));
						Header.AppendChild(Text);
						Line.AppendChild(Header);

						Header = xmlDoc.CreateElement("sTermHeader");
						Text = xmlDoc.CreateTextNode(sRemark);
						Header.AppendChild(Text);
						Line.AppendChild(Header);

						Header = xmlDoc.CreateElement("sTermLines");
						Text = xmlDoc.CreateTextNode(sText);
						Header.AppendChild(Text);
						Line.AppendChild(Header);
					}
                }

                // bHasResTerms is "1" when either the calc-table terms or the additional terms
                // wrote at least one ResTerms element.
                Header = xmlDoc.CreateElement("bHasResTerms");
                Text = xmlDoc.CreateTextNode(blnResTermsExist ? "1" : "0");
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                try
                {
					for (i1 = 0; Res.lstSubItems_GroupBy != null && i1 < Res.lstSubItems_GroupBy.Count; i1++)
					{
						lstValidSubItemIds.Add(Res.lstSubItems_GroupBy[i1].iSubItemId);
					}

					// BottomText settings are each cast to CResTermsSetting_BottomText, and every
					// non-empty value gives a BottomLine with one sBottomLine. This section has
					// its own try, so a failure drops only the bottom lines.
					lstSettings = objResTerms.GetValues(Item.iItemId, iItemBranchId, Item.iClientsItemId/*CA*/, iLang, eResTermsSettings_LineType_t.BottomText, iSalesSegment, Res.eLineType, bManualQuotation, bvCoupon, bIsClub, bIsRomO, Res.iSalesSegment, Res.iSelfCustFld_0, lstValidSubItemIds, Res.lstDistinctExtras);

					for (int i2 = 0; i2 < lstSettings.Count; i2++)
					{
						string sBottomLine = ((CResTermsSetting_BottomText)lstSettings[i2]).sValue;

						if (sBottomLine == null)
						{
							sBottomLine = "";
						}
						if (sBottomLine.Length > 0)
						{
							Line = xmlDoc.CreateElement("BottomLine");
							RootNode.AppendChild(Line);

							Header = xmlDoc.CreateElement("sBottomLine");
							Text = xmlDoc.CreateTextNode(sBottomLine);
							Header.AppendChild(Text);
							Line.AppendChild(Header);
						}
					}
				}
                catch
                {
                }
                for (i1 = 0; Res.lstSubItems_GroupBy != null && i1 < Res.lstSubItems_GroupBy.Count; i1++)
                {
                    lstValidSubItemIds.Add(Res.lstSubItems_GroupBy[i1].iSubItemId);
                }

                // The PictureLink query has no local try, so an exception here ends the method
                // through the outer catch with false.
                lstSettings = objResTerms.GetValues(Item.iItemId, iItemBranchId, Item.iClientsItemId/*CA*/, iLang, eResTermsSettings_LineType_t.PictureLink, iSalesSegment, Res.eLineType, bManualQuotation, bvCoupon, bIsClub, bIsRomO, Res.iSalesSegment, Res.iSelfCustFld_0, lstValidSubItemIds, Res.lstDistinctExtras);
                // The ImageLinks container is written whenever any setting exists. ImgLnk children
                // need both URLs non-empty, so the container can end up empty.
                if (lstSettings.Count > 0)
                {
                    Line = xmlDoc.CreateElement("ImageLinks");
                    RootNode.AppendChild(Line);
                }


                for (int i2 = 0; i2 < lstSettings.Count; i2++)
                {
                    BCResTermsSetting csSettingValue = lstSettings[i2];
                    string sLnkUrl = ((CResTermsSetting_ImgLink)csSettingValue).LnkUrl;
                    string sImageUrl = ((CResTermsSetting_ImgLink)csSettingValue).ImageUrl;

                    if (sLnkUrl == null)
                    {
                        sLnkUrl = "";
                    }

                    if (sImageUrl == null)
                    {
                        sImageUrl = "";
                    }

                    if ((sLnkUrl.Length > 0) && (sImageUrl.Length > 0))
                    {
                        SubLine = xmlDoc.CreateElement("ImgLnk");
                        Line.AppendChild(SubLine);

                        Header = xmlDoc.CreateElement("sLnkUrl");
                        Text = xmlDoc.CreateTextNode(sLnkUrl);
                        Header.AppendChild(Text);
                        SubLine.AppendChild(Header);

                        Header = xmlDoc.CreateElement("sImageUrl");
                        Text = xmlDoc.CreateTextNode(sImageUrl);
                        Header.AppendChild(Text);
                        SubLine.AppendChild(Header);
                    }
                }

                string sPath = "";
                int iIndex;
                for (int i5 = 0; Res.lstSubItems_GroupBy != null && i5 < Res.lstSubItems_GroupBy.Count; i5++)
                {
                    lstValidSubItemIds.Add(Res.lstSubItems_GroupBy[i5].iSubItemId);
                }

                // The AttachFile query also has no local try; a failure ends the method through
                // the outer catch.
                lstSettings =
                objResTerms.GetValues(Item.iItemId,
                    iItemBranchId,
                    Item.iClientsItemId/*CA*/,
                    iLang,
                    eResTermsSettings_LineType_t.AttachFile,
                    iSalesSegment,
                    Res.eLineType,
                    bManualQuotation,
                    bvCoupon,
                    bIsClub,
                    bIsRomO,
                    Res.iSalesSegment,
                    Res.iSelfCustFld_0,
                    lstValidSubItemIds,
                    Res.lstDistinctExtras);

                // iIndex2 counts only settings with a non-empty path, so written attachments get
                // consecutive indexes 0, 1, 2 even when empty paths sit between them.
                for (int i2 = 0, iIndex2 = 0; i2 < lstSettings.Count; i2++)
                {
                    sPath = ((CResTermsSetting_AttachFile)lstSettings[i2]).sPath;
                    if (!string.IsNullOrEmpty(sPath))
                    {
                        iIndex = iIndex2++;
                        Line = xmlDoc.CreateElement("AttachFile");
                        RootNode.AppendChild(Line);

                        bool blnFileExists = false;
                        try
                        {
                            // The existence check runs against the local file system of the
                            // process; a check that throws leaves bFileExists at "0".
                            blnFileExists = System.IO.File.Exists(sPath);
                        }
                        catch
                        {
                        }

                        Header = xmlDoc.CreateElement("sPath");
                        Text = xmlDoc.CreateTextNode(sPath);
                        Header.AppendChild(Text);
                        Line.AppendChild(Header);

                        Header = xmlDoc.CreateElement("bFileExists");
                        Text = xmlDoc.CreateTextNode(blnFileExists ? "1" : "0");
                        Header.AppendChild(Text);
                        Line.AppendChild(Header);

                        // The file name is the text after the last backslash: "X\Y\terms.pdf"
                        // gives "terms.pdf". A path with no backslash is used whole.
                        string[] arrFileNames = sPath.Split(Convert.ToChar("\\"));
                        string sFileName = arrFileNames[arrFileNames.Length - 1];

                        Header = xmlDoc.CreateElement("sFileName");
                        Text = xmlDoc.CreateTextNode(sFileName);
                        Header.AppendChild(Text);
                        Line.AppendChild(Header);

                        Header = xmlDoc.CreateElement("iIndex");
                        Text = xmlDoc.CreateTextNode((iIndex).ToString());
                        Header.AppendChild(Text);
                        Line.AppendChild(Header);
                    }
                }

                // Charter reservations get a payment list. If the line query (called with argument
                // 2) returns no rows, payments are computed here from the reservation header and
                // its lines. Otherwise xmlPaymentList writes them from that query's rows. Any
                // failure in this section is swallowed.
                if (Res.eTariffType == eTariffType_t.Charters)
                {
                    try
                    {
                        dsTexts = _DBInterface.dsResLinesLines(Res.iItemId, Res.iOrderId, Res.eLineType, 2);
                        if (dsTexts.Tables[0].Rows.Count == 0)
                        {
                            DataSet dsOrders = _DBInterface.dsResHeader(Res.iItemId, Res.iOrderId, (short)(int)Res.eLineType);
                            DateTime dtLine;
                            Int16 sNights;
                            decimal cPrice;
                            decimal cUnitPrice, cDiscount1;
                            decimal cPriceWithDisc;
                            decimal cHeaderPrice = 0m;
                            decimal cHeaderDiscount = 0m;

                            try
                            {
                                // The header price and the header percent discount are read from
                                // the header row; a missing row leaves both at 0.
                                cHeaderPrice = Convert.ToDecimal(dsOrders.Tables[0].Rows[0]["cPrice"]);
                                cHeaderDiscount = Convert.ToDecimal(dsOrders.Tables[0].Rows[0]["cDiscount"]);
                            }
                            catch
                            {
                                // Val Error KLUDGE!
                            }

                            DataView dvLines = _DBInterface.dsResLines(Res.iItemId, Res.iOrderId, (short)(int)Res.eLineType).Tables[0].DefaultView;
                            // Only lines with iStatus 1 take part.
                            dvLines.RowFilter = "iStatus=1";
                            decimal cLinePrice;
                            for (int iLine = 0; iLine < dvLines.Count; iLine++)
                            {
                                dtLine = Convert.ToDateTime(dvLines[iLine]["dtStart"]);
                                // Nights per line are the day difference plus 1, so a line from
                                // day 3 to day 5 counts 3 nights.
                                TimeSpan t = Convert.ToDateTime(dvLines[iLine]["dtEnd"]) - dtLine;
                                sNights = Convert.ToInt16(t.Days + 1);
                                cLinePrice = Convert.ToDecimal(dvLines[iLine]["cPrice"]);
                                cUnitPrice = Convert.ToDecimal(dvLines[iLine]["cUnitPrice"]);
                                cDiscount1 = Convert.ToDecimal(dvLines[iLine]["cDiscount"]);

                                // The unit price is reduced first by the line discount and then by
                                // the header percent: unit 200, line discount 20 and header 10
                                // give 180 - 18 = 162. cPriceWithDisc applies only the header
                                // percent to the line total, so 500 becomes 450.
                                cPrice = cUnitPrice - cDiscount1 - (cUnitPrice - cDiscount1) * cHeaderDiscount / 100;
                                cPriceWithDisc = Convert.ToDecimal(cLinePrice - (cLinePrice * cHeaderDiscount / 100));

                                // With a positive header price, each qualifying line appends its
                                // own bPaymentList "1" before its entry; a zero header price
                                // writes nothing for any line.
                                if (cHeaderPrice > decimal.Zero)
                                {
                                    Header = xmlDoc.CreateElement("bPaymentList");
                                    Text = xmlDoc.CreateTextNode("1");
                                    Header.AppendChild(Text);
                                    RootNode.AppendChild(Header);

                                    xmlPaymentList_NoRLL(dtLine, sNights, cPrice, cPriceWithDisc, ref xmlDoc, ref RootNode);
                                }
                            }
                        }
                        else
                        {
                            // When lines exist, one bPaymentList flag is written and
                            // xmlPaymentList lays out the rows, receiving
                            // Params.bMnthlyPay_CoordinatePayments.
                            Header = xmlDoc.CreateElement("bPaymentList");
                            Text = xmlDoc.CreateTextNode("1");
                            Header.AppendChild(Text);
                            RootNode.AppendChild(Header);

                            xmlPaymentList(dsTexts, ref xmlDoc, ref RootNode, Params.bMnthlyPay_CoordinatePayments);
                        }
                    }
                    catch
                    {
                        // ValErr
                    }
                }

                // A reservation flagged to send a confirmation link gets bConfirmLnk and a token.
                if (Res.Flags.NeedSendConfirmLink == true)
                {
                    Header = xmlDoc.CreateElement("bConfirmLnk");
                    Text = xmlDoc.CreateTextNode("1");
                    Header.AppendChild(Text);
                    RootNode.AppendChild(Header);

                    // The token is iItemId + 77 × iOrderId: item 5 and order 100 give "7705".
                    string sTok = Convert.ToString(Res.iItemId + 77 * Res.iOrderId).ToString();
                    Header = xmlDoc.CreateElement("sToken");
                    Text = xmlDoc.CreateTextNode(sTok);
                    Header.AppendChild(Text);
                    RootNode.AppendChild(Header);
                }

                string sSelfCheckIn;
                // Self check-in is on only when the parameter is exactly "True". Any other value,
                // or a missing parameter, writes bSelfCheckin "0" and no link.
                sSelfCheckIn = _DBInterface.GetParam(iItemId, "bSelfCheckIn");
                if (!string.IsNullOrEmpty(sSelfCheckIn))
                {
                    if (sSelfCheckIn == true.ToString())
                    {
                        Header = xmlDoc.CreateElement("bSelfCheckin");
                        Text = xmlDoc.CreateTextNode("1");
                        Header.AppendChild(Text);
                        RootNode.AppendChild(Header);

                        // The query text "ItemId=…&OrderId=…" is encrypted by
                        // CMyEncryptString.Encrypt, then URL-encoded and HTML-encoded before it is
                        // placed in the link's query string.
                        string sVal = "ItemId=" + Res.iItemId + "&OrderId=" + Res.iOrderId;
                        string sKey = "SELF_CHECKIN_KEY_PLACEHOLDER";

                        sVal = CMyEncryptString.HtmlEncode(CMyEncryptString.UrlEncode(CMyEncryptString.Encrypt(sKey, sVal)));
                        string sSelfCheckInLnk = string.Format("https://selfcheckin.example/Main/SelfCheck?{0}", sVal);

                        Header = xmlDoc.CreateElement("SelfCheckinLink");
                        Text = xmlDoc.CreateTextNode(sSelfCheckInLnk);
                        Header.AppendChild(Text);
                        RootNode.AppendChild(Header);
                    }
                    else
                    {
                        Header = xmlDoc.CreateElement("bSelfCheckin");
                        Text = xmlDoc.CreateTextNode("0");
                        Header.AppendChild(Text);
                        RootNode.AppendChild(Header);
                    }
                }
                else
                {
                    Header = xmlDoc.CreateElement("bSelfCheckin");
                    Text = xmlDoc.CreateTextNode("0");
                    Header.AppendChild(Text);
                    RootNode.AppendChild(Header);
                }

                Header = xmlDoc.CreateElement("iAgentId");
                Text = xmlDoc.CreateTextNode(Res.iAgentId.ToString());
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);
                string sAgentName = "";
                // The agent name is MyClient's full name when that record was loaded. Otherwise
                // the agent row is read here for its client id, and the name comes from that
                // client's details. These reads have no local try, so a missing row ends the
                // method through the outer catch.
                if (Res.iAgentId > 0)
                {
                    if (MyClient == null)
                    {
                        if (iAgentSubClientId == 0)
                        {
                            iAgentSubClientId = Convert.ToInt32(_DBInterface.dsAgents(Item.iClientsItemId, Res.iAgentId).Tables[0].Rows[0]["iClientId"]);
                        }

                        if (iAgentSubClientId > 0)
                        {
                            sAgentName = _DBInterface.dsClientDetails(Item.iClientsItemId, iAgentSubClientId).Tables[0].Rows[0]["sFullName"].ToString();
                        }
                    }
                    else
                    {
                        sAgentName = MyClient.sFullName;
                    }
                }
                Header = xmlDoc.CreateElement("sAgentName");
                Text = xmlDoc.CreateTextNode(sAgentName);
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                // Advertiser
                string sAdvertiserDesc = "";
                Header = xmlDoc.CreateElement("iAdvertiserId");
                Text = xmlDoc.CreateTextNode(Res.iAdvertiserId.ToString());
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);
                // The advertiser description is looked up under the parent item only for a
                // positive advertiser id; a missing row leaves it empty, and both the id and the
                // description are written either way.
                if (Res.iAdvertiserId > 0)
                {
                    try
                    {
                        sAdvertiserDesc = _DBInterface.dsAdvertisers(Item.iParentItemId, Res.iAdvertiserId).Tables[0].Rows[0]["sDesc"].ToString();
                    }
                    catch
                    {
                        // ignore
                    }
                }

                Header = xmlDoc.CreateElement("sAdvertiserDesc");
                Text = xmlDoc.CreateTextNode(sAdvertiserDesc);
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);
                // iSalesSegment
                Header = xmlDoc.CreateElement("iSalesSegment");
                Text = xmlDoc.CreateTextNode(Res.iSalesSegment.ToString());
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);

                // Without a sales segment the element holds the literal text "sSalesSegment". For
                // a positive segment the description lookup has no local try.
                string sSalesSegment = "sSalesSegment";
                if (Res.iSalesSegment > 0)
                {
                    sSalesSegment = _DBInterface.dstblStatus(Item.iParentItemId, "SalesSegment", Res.iSalesSegment).Tables[0].Rows[0]["sDesc"].ToString();
                }

                Header = xmlDoc.CreateElement("sSalesSegment");
                Text = xmlDoc.CreateTextNode(sSalesSegment);
                Header.AppendChild(Text);
                RootNode.AppendChild(Header);
                // ------- 
                if (!string.IsNullOrEmpty(Res.sAgentOrderId) && Res.sAgentOrderId.Length > 4 && Res.iAgentId == 251)
                {
                    string sPolicyXML = _DBInterface.dstblTexts(Res.iItemId, etblTextRefType_t.BookingCancel_Policy, 0).Tables[0].Rows[0]["sText"].ToString();

                    if (!string.IsNullOrEmpty(sPolicyXML))
                    {
                        // Entries are separated by '|', and each entry splits on ':' into Name
                        // (first part) and Value (second part), so "A:1|B:2" writes two Policy
                        // elements. An entry without ':' has no second part, and the resulting
                        // exception ends the method through the outer catch.
                        string[] policies = sPolicyXML.Split('|');

                        if (policies != null)
                        {
                            for (int iPolicy = 0; iPolicy < policies.Length; iPolicy++)
                            {
                                XmlElement policyHeader = xmlDoc.CreateElement("Policy");

                                RootNode.AppendChild(policyHeader);

                                string[] cp = policies[iPolicy].Split(':');

                                Header = xmlDoc.CreateElement("Name");

                                Text = xmlDoc.CreateTextNode(cp[0]);

                                Header.AppendChild(Text);

                                policyHeader.AppendChild(Header);

                                Header = xmlDoc.CreateElement("Value");

                                Text = xmlDoc.CreateTextNode(cp[1]);

                                Header.AppendChild(Text);

                                policyHeader.AppendChild(Header);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // The exception is swallowed; callers see only the false result and whatever
                // elements were appended before the failure.
                blnSuccess = false;
            }
            // True means the whole sequence ran, although inner catches may have left out single
            // elements or sections.
            return blnSuccess;
		} // ResHeader
    }
}
