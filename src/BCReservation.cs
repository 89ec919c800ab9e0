/*
 * Loads one reservation from the database into public fields, through Fill overloads that each
 * pass their defaults on until the widest one does the work. Fill reads the header, then the room
 * lines, and derives the start date, nights and room count from those lines. It then builds
 * grouped room summaries and loads the extras, ordered by time, giving each its meal timings,
 * activities or monthly payments. Each extra is attached either to its room or to the
 * reservation-level list. Last comes a check of active-day bookings and loading of remarks, terms
 * and quotation prices. DBInterface must be set before Fill, and failures come back as false
 * rather than as exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EzModel.Data;
using System.Data;
using System.Linq;
using EZCommon;

namespace GalvaRix
{


	public abstract partial class BCReservation
	{
		/// <summary>
		/// Every database read in Fill goes through this object, so it must be assigned through
		/// DBInterface first; if it is null, Fill's outer catch turns the failure into a false
		/// result.
		/// </summary>
		protected BCDBInterface _DBInterface;
		public short iItemId;
		public int iUserId;
		public DateTime dtCreated;
		public DateTime dtUpdate;
		/// <summary>
		/// Fill overwrites this with the earliest room start date it finds, and the active-days
		/// check later parses it back as the booking start.
		/// </summary>
		public string sDate;
		/// <summary>
		/// Fill derives this from the room lines: the day span from earliest start to latest end,
		/// plus one.
		/// </summary>
		public short iNights;
		public short iRooms;
		public decimal cPrice;
		public decimal cVat;
		public decimal cCPI;
		public decimal cTax_0;
		public decimal cTax_1;
		public decimal cTax_2;
		public Int16 iCurrency;
		public bool bMonthly;
		public decimal cCommission;
		public decimal cDiscount;
		public decimal cPaid;
		public int iOrderId;
		public bool bVacancy;
		public bool bSalePrice;
		public short iChangeLevel;
		public short iPriceLevel;
		/// <summary>
		/// Rooms of the reservation; Fill reads this after Fill_ResLines and uses list positions to
		/// match extras to rooms, so its order matters.
		/// </summary>
		public List<CSubItem> lstSubItems;
		/// <summary>
		/// Extras not tied to a room (iResLineId of 99 or more) end up here; it is created in the
		/// constructor, unlike the room lists.
		/// </summary>
		public List<CAdd> lstAdds;
		/// <summary>
		/// Created lazily in Fill, holding one summary per grouped database row, so it stays null
		/// when no such rows exist.
		/// </summary>
		public List<CSubItem> lstSubItems_GroupBy;
		public bool bPaid;
		public short iAgentId;
		public decimal cAgent;
		public int iPayClientId;
		public int iClientId;
		public int iSecondClientId;
		public int iContactId;
		public bool bPriceWithNoVat;
		public short iClerkId;
		public short iCancelClerkId;
		public eOrderLineType_t eLineType;
		public short iAdvertiserId;
		public int iAgentContact;
		public eOthHu_t eOTH_HU;
		public eTariffType_t eTariffType;
		/// <summary>
		/// Fill sets this back to 0 when the rooms do not all share the same date ranges.
		/// </summary>
		public int iActiveDays;
		public short iMarketingLineId;
		public short iSelfCustFld_0 = 0;
		public short iSelfCustFld_1 = 0;
		public short iSelfCustFld_2 = 0;
		public short iSalesSegment = 0;
		public short iBoardBase;
		public decimal cPropertyOwnerFixed;
		public decimal cAgentFixed;
		public short iCallCntr_ItemId;
		public int iCallCntr_ClientId;
		public short iCallCntr_ClerkId;

		/// <summary>
		/// Set at the end of Fill only when quotation price text exists; otherwise it keeps
		/// whatever it held before.
		/// </summary>
		public CManualResPrice_List QutationPriceList;

		public BCDBInterface DBInterface { set { _DBInterface = value; } }

		public int iCompanyId;
		public DateTime dtReceived;
		public DateTime dtLastUpdate;

		/// <summary>
		/// Gathers each extra id used in the reservation, first from every room's extras, then from
		/// the reservation-level extras. The dictionary is keyed by id, so repeats are dropped:
		/// rooms holding extras 5 and 7 plus reservation extras 5 and 9 yield the three ids 5, 7
		/// and 9. Null lists are skipped by the loop conditions.
		/// </summary>
		public List<int> lstDistinctExtras
		{
			get
			{
				Dictionary<int, int> lst = new Dictionary<int, int>();
				for (int i = 0; lstSubItems != null && i < lstSubItems.Count; i++)
				{
					CSubItem c = (CSubItem)lstSubItems[i];
					for (int y = 0; c.lstAdds != null && y < c.lstAdds.Count; y++)
					{
						CAdd a = (CAdd)c.lstAdds[y];
						if (!lst.ContainsKey(a.iExtraId))
							lst.Add(a.iExtraId, a.iExtraId);
					}
				}
				for (int y = 0; lstAdds != null && y < lstAdds.Count; y++)
				{
					CAdd a = (CAdd)lstAdds[y];
					if (!lst.ContainsKey(a.iExtraId))
						lst.Add(a.iExtraId, a.iExtraId);
				}
				return lst.Values.ToList<int>();
			}
		}

		/// <summary>
		/// Only lstAdds is created here; lstSubItems and lstSubItems_GroupBy stay null until
		/// filled, which is why every reader null-checks them.
		/// </summary>
		protected BCReservation()
		{
			lstAdds = new List<CAdd>();
		}

		/// <summary>
		/// Resets counts, price, VAT, commission, change level, tariff type, the OTH_HU value and
		/// empties the three lists; other fields such as sDate, cDiscount, the taxes and the
		/// remarks keep their values.
		/// </summary>
		public void Clear()
		{
			iUserId =
				this.iAgentContact =
				this.iActiveDays = 0;
			iNights =
				iRooms =
				0;
			cVat =
				cPrice =
				cCommission =
				0;
			iChangeLevel = 0;
			eTariffType = eTariffType_t.stDefault;
			eOTH_HU = eOthHu_t.houseOnly;

			if (lstSubItems != null) lstSubItems.Clear();

			if (lstAdds != null) lstAdds.Clear();

			if (lstSubItems_GroupBy != null) lstSubItems_GroupBy.Clear();



		}

		#region nitka

		public string sSaleDesc = "";
		public decimal cExchangeRate = (decimal)1;
		/// <summary>
		/// Fill may switch this from ByProposal, or from any mode when active days are dropped,
		/// back to Search_Results.
		/// </summary>
		public FormResMode_t eResMode = FormResMode_t.Search_Results;
		public string sRemark = "";
		public string sRemark2 = "";
		public string sCCard = "";
		public bool bDatesChanged = true;
		public string sPrivateRemark = "";
		public string sChnlRemark = "";
		public ExtFlags Flags = new ExtFlags();
		public short iStatus = 1;
		public string sCheckinTime = "";
		public string sAgentOrderId = "";
		public string sPropertyOwnerRemark = "";
		public string sKitchenRemark = "";
		public string sAdditionalReservationTerms_Header = "";
		public string sAdditionalReservationTerms_Body = "";
		public string sGroupName = "";

		#endregion

		// Parameters reference:
		// iParentItemId: As parameter, 
		// if bIgnoreMultiChainGuestSetting is send true then it must 
		// be sent as main item.
		// if bIgnoreMultiChainGuestSetting is false it must be header
		// item.

		public bool Fill(short iParentItemId, short iItemId, eOrderLineType_t eLineType, int iOrderId, short iLang,
				ref System.Data.DataSet dsReservationFormLines, bool bMnthlyPay_CoordinatePayments, eResFill_t eResFillType)
		{
			// Forwards with no paid amounts, no invoice type, no rooming-list details and line id
			// 0, meaning all lines.
			return Fill(iParentItemId, iItemId, eLineType, iOrderId, iLang, ref dsReservationFormLines, false, eInvoiceType_t.eNone, false, bMnthlyPay_CoordinatePayments, 0, eResFillType);
		}

		public bool Fill(short iParentItemId, short iItemId, eOrderLineType_t eLineType, int iOrderId, short iLang, ref System.Data.DataSet dsReservationFormLines,
				bool bMnthlyPay_CoordinatePayments, int iReservationsLineId, eResFill_t eResFillType)
		{
			// Same defaults as the first overload, but restricted to one reservation line when
			// iReservationsLineId is positive.
			return Fill(iParentItemId, iItemId, eLineType, iOrderId, iLang, ref dsReservationFormLines, false, eInvoiceType_t.eNone, false, bMnthlyPay_CoordinatePayments, iReservationsLineId, eResFillType);
		}

		public bool Fill(short iParentItemId, short iItemId, eOrderLineType_t eLineType, int iOrderId, short iLang, ref System.Data.DataSet dsReservationFormLines,
			bool bWithCPaid,
			eInvoiceType_t eInvoiceType,
			bool bWithRoomingListDetails,
			bool bMnthlyPay_CoordinatePayments,
			eResFill_t eResFillType)
		{
			return Fill(iParentItemId, iItemId, eLineType, iOrderId, iLang, ref dsReservationFormLines, bWithCPaid, eInvoiceType, bWithRoomingListDetails, bMnthlyPay_CoordinatePayments, 0, eResFillType);
		}

		public bool Fill(short iParentItemId, short iItemId, eOrderLineType_t eLineType, int iOrderId, short iLang, ref System.Data.DataSet dsReservationFormLines,
			bool bWithCPaid,
			eInvoiceType_t eInvoiceType,
			bool bWithRoomingListDetails,
			bool bMnthlyPay_CoordinatePayments,
			int iReservationsLineId,
			eResFill_t eResFillType)
		{

			// Every overload ends here with bForceNotCycled false.
			return Fill(iParentItemId, iItemId, eLineType, iOrderId, iLang, ref dsReservationFormLines, bWithCPaid, eInvoiceType, bWithRoomingListDetails, bMnthlyPay_CoordinatePayments, iReservationsLineId, eResFillType, false);
		}


		public bool Fill(short iParentItemId, short iItemId, eOrderLineType_t eLineType, int iOrderId, short iLang, ref System.Data.DataSet dsReservationFormLines,
			bool bWithCPaid,
			eInvoiceType_t eInvoiceType,
			bool bWithRoomingListDetails,
			bool bMnthlyPay_CoordinatePayments,
			int iReservationsLineId,
			eResFill_t eResFillType, bool bForceNotCycled)
		{

			// Starts true so that a step which is skipped does not fail the result; each loading
			// stage can only turn it false.
			bool bRetVal = true;
			this.iItemId = iItemId;
			this.iOrderId = iOrderId;
			this.eLineType = eLineType;

			ArrayList alReservationLinesLinkedListIds = new ArrayList();
			bool bCycledReservationRes = false;
			DataSet ds;
			DataRow dr;

			try
			{

				// The header must load first because Fill_ResHeader reports through
				// bCycledReservationRes whether this is a cycled reservation, which later changes
				// how the grouped rows are read.
				ds = _DBInterface.dsResHeader(iItemId, iOrderId, (short)eLineType);
				bRetVal = Fill_ResHeader(ds, ref bCycledReservationRes);

				// A non-positive line id is passed as -1 so that the query returns all lines.
				ds = _DBInterface.dsReservationFormLines(iItemId, eLineType, iOrderId, iLang, iReservationsLineId > 0 ? iReservationsLineId : -1, bWithCPaid, eInvoiceType, bWithRoomingListDetails);

				// Handed to the caller before the lines are parsed, so the caller gets the raw
				// dataset even if a later step fails.
				dsReservationFormLines = ds;


				if (bRetVal)
				{
					// Room lines are parsed only after a good header, and the ids list filled here
					// lines up by position with lstSubItems for placing extras later.
					bRetVal = Fill_ResLines(ds, ref alReservationLinesLinkedListIds, iParentItemId, bWithRoomingListDetails, eInvoiceType, bMnthlyPay_CoordinatePayments, bWithCPaid);
				}

				// 1. nights, rooms
				if (lstSubItems != null && lstSubItems.Count > 0)
				{

					CDateTime dt1 = new CDateTime();
					DateTime dt2 = new DateTime(2001, 1, 1);

					foreach (CSubItem i in lstSubItems)
					{
						// dt1 is reset from sDate on each pass, so sDate always holds the earliest
						// start seen so far; dt2 starts at a fixed early floor and rises to the
						// latest end.
						dt1.SetDate(sDate);
						if (i.dtStart < dt1.dtDate)
						{
							dt1.SetDate(i.dtStart);
							sDate = dt1.sDate;
						}

						if (i.dtEnd > dt2) dt2 = i.dtEnd;

					}


					// Inclusive count: a room from day 10 to day 12 gives (12 - 10) + 1 = 3
					// nights.
					iNights = Convert.ToInt16((dt2 - dt1.dtDate).Days + 1);
					iRooms = Convert.ToInt16(lstSubItems.Count);

				}

				// Only the first table of the room-line dataset is checked here, before ds is
				// reused for the grouped query.
				if (eResMode == FormResMode_t.ByProposal && ds.Tables[0].Rows.Count > 0)
					eResMode = FormResMode_t.Search_Results;

				// lstSubItems_GroupBy and distinctive extras (done in call to dsReservationFormLines_GroupBy)
				ds = _DBInterface.dsReservationFormLines_GroupBy(iItemId, eLineType, iOrderId, iLang, bCycledReservationRes, eResFillType);

				// 1. testing if distinct room type and dates
				for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
				{

					dr = ds.Tables[0].Rows[i];
					int iSubItemId = Convert.ToInt32(dr["iSubItemId"]);

					bool b = true;
					// When one line is requested, only the group row matching the first room is
					// kept; otherwise every row becomes a summary.
					if (iReservationsLineId > 0) b = (iSubItemId == lstSubItems[0].iSubItemId);

					if (b)
					{

						CSubItem i1 = new CSubItem();
						i1.iItemId = iItemId;
						i1.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
						i1.bDorm = Convert.ToBoolean(dr["bDorm"]);
						i1.bMngByBed = Convert.ToBoolean(dr["bMngByBed"]);

						i1.iRooms = Convert.ToInt16(dr["iRooms"]);

						// Dates are copied unless the reservation is cycled and no special fill
						// type was asked for, in which case the summary keeps default dates.
						if (!bCycledReservationRes || eResFillType != eResFill_t.NONE)
						{
							i1.dtStart = Convert.ToDateTime(dr["dtStart"]);
							i1.dtEnd = Convert.ToDateTime(dr["dtEnd"]);
						}

						i1.iAdults = Convert.ToInt16(dr["iAdults"]);
						i1.iChilds = Convert.ToInt16(dr["iChilds"]);
						i1.iInfants = Convert.ToInt16(dr["iInfants"]);
						i1.sCheckInTime = dr["sCheckInTime"].ToString();
						i1.sCheckOutTime = dr["sCheckOutTime"].ToString();

						i1.cPrice = Convert.ToDecimal(dr["cLinePrice"]);
						try
						{
							i1.cUnitPrice = Convert.ToDecimal(dr["cUnitPrice"]);
						}
						catch { i1.cUnitPrice = 0; }

						try
						{
							i1.cDiscount = Convert.ToDecimal(dr["cDiscount"]);
						}
						catch { i1.cDiscount = 0; }

						try
						{
							// The coupon flag is set only when the maximum and minimum agree,
							// meaning every grouped line has the same coupon state; mixed or
							// unreadable values leave the default.
							if (Convert.ToBoolean(dr["bMaxbCoupon"]) == Convert.ToBoolean(dr["bMinbCoupon"])) // this test checks if data is correct
								i1.bCoupon = Convert.ToBoolean(dr["bMaxbCoupon"]);

						}
						catch
						{
						}

						if (this.lstSubItems_GroupBy == null)
							this.lstSubItems_GroupBy = new List<CSubItem>();

						this.lstSubItems_GroupBy.Add(i1);
					}
				}



				// 3. Additional extras
				DataView dv;
				// For a single-line fill, extras are limited to the first room's line id; 0 asks
				// for all extras of the order.
				if (iReservationsLineId > 0)
					dv = _DBInterface.dvReservationFormAdds(iItemId, eLineType, iOrderId, lstSubItems[0].iLineId, false, bWithCPaid, eInvoiceType);
				else
					dv = _DBInterface.dvReservationFormAdds(iItemId, eLineType, iOrderId, 0, false, bWithCPaid, eInvoiceType);



				bool bIsHH;
				DataRowView drv;

				// Splitting timing extras and others
				dv.Table.Columns.Add("dtFullValue", typeof(System.DateTime));
				for (int i = 0; i < dv.Count; i++)
				{
					drv = dv[i];
					bIsHH = false;
					DateTime fullValue = Convert.ToDateTime("2001-01-01");

					try
					{
						bIsHH = Convert.ToBoolean(drv["bTiming"]);
					}
					catch
					{ }

					try
					{
						fullValue = Convert.ToDateTime(drv["dtValue"]);
						if (!bIsHH)
						{
							drv["dtFullValue"] = fullValue;
						}
						else
						{
							try
							{
								string[] tmp = drv["sAdds"].ToString().Split('~');
								if (tmp.Length != 0)
									drv["dtFullValue"] = Convert.ToDateTime(fullValue.ToShortDateString() + " " + tmp[0]);
							}
							catch
							{
								drv["dtFullValue"] = Convert.ToDateTime("2001-01-01");
							}

						}
					}
					catch
					{
						drv["dtFullValue"] = Convert.ToDateTime("2001-01-01");
					}
				}

				// Read once before the loop; only the text "true", in any letter case, turns on
				// realize codes below.
				string sParam = _DBInterface.GetParam(iItemId, "bDisplay_RealizeCode");
				// Sorting the view makes the following loop read extras in time order, which is
				// the order they are added to each list.
				dv.Sort = "dtFullValue";


				// A failure on any extra sets the result to false, but the extras read before it
				// stay attached and the later loading steps still run.
				try
				{
					for (int i = 0; i < dv.Count; i++)
					{
						CAdd a = new CAdd();
						drv = dv[i];
						a.iItemId = Convert.ToInt16(drv["iItemId"]);
						a.iExtraId = Convert.ToInt16(drv["iExtraId"]);
						a.iCurrency = Convert.ToInt16(drv["iCurrency"]);
						a.cPrice = Convert.ToDecimal(drv["cAdds"]);
						a.cMidaliaCommission = Convert.ToDecimal(drv["cMidaliaCommission"]);
						a.bPaid = Convert.ToInt32(drv["bPaid"]) == 1 ? true : false;
						if (bWithCPaid)
						{
							a.cPaid = Convert.ToDecimal(drv["cPaid"]);
						}
						a.iLineId = Convert.ToInt32(drv["iLineId"]);
						a.iResLineId = Convert.ToInt16(drv["iResLineId"]);
						a.iQty = Convert.ToInt16(drv["iQty"]);
						a.cUnitPrice = Convert.ToDecimal(drv["cUnitPrice"]);
						a.cDiscount = Convert.ToDecimal(drv["cDiscount"]);
						a.iQty_Adult = Convert.ToInt16(drv["iQty_Adult"]);
						a.cUnitPrice_Adult = Convert.ToDecimal(drv["cUnitPrice_Adult"]);
						a.iQty_Child = Convert.ToInt16(drv["iQty_Child"]);
						// When no adult or child split is stored, the whole quantity counts as
						// adults at the unit price; iQty 3 with 0 adults and 0 children becomes 3
						// adults.
						if (a.iQty_Adult + a.iQty_Child == 0 && a.iQty > 0)
						{
							a.iQty_Adult = a.iQty;
							a.cUnitPrice_Adult = a.cUnitPrice;
						}
						a.cUnitPrice_Child = Convert.ToDecimal(drv["cUnitPrice_Child"]);
						a.eExtraType = (eExtraType_t)Convert.ToInt16(drv["iExtraType"]);
						a.eDebitType = (eDebitType_t)Convert.ToInt32(drv["iDebitType"]);
						// extras correct DebitCalc in eAddsDebitType
						a.eAddsDebitType = (eDebitType_t)Convert.ToInt32(drv["iAddsDebitType"]);

						// The description depends on debit type and fill type; with no special
						// fill type the raw sAdds text is shown for these types.
						if (a.eDebitType == eDebitType_t.dtBU)
						{
							if (eResFillType == eResFill_t.NONE)
							{
								a.sDesc = Convert.ToString(drv["sAdds"]);
							}
							else
							{
								// sAdds is split on ';' and its first two parts are appended only
								// if there are at least two: "A;B" gives "desc - A-B", while a
								// single part leaves just the extra description.
								string veh = "", um = "";
								try
								{
									string s = Convert.ToString(drv["sAdds"]);
									if (s != null && s.Length > 0)
									{
										string[] arr = s.Split(Convert.ToChar(";"));
										if (arr.Length > 1)
										{
											veh = arr[0];
											um = arr[1];
										}
									}
								}
								catch
								{
								}
								a.sDesc = Convert.ToString(drv["sExtraDesc"]) + ((um.Length > 0) ? " - " + veh + "-" + um : ""); ;
							}
						}
						else if (a.eDebitType == eDebitType_t.dtUnitsChildUnitsAdult || a.eDebitType == eDebitType_t.dtByUnitsHHMMPerActivity)
						{
							if (eResFillType == eResFill_t.NONE)
								a.sDesc = Convert.ToString(drv["sAdds"]);
							else a.sDesc = Convert.ToString(drv["sExtraDesc"]);
						}
						else
						{
							a.sDesc = Convert.ToString(drv["sExtraDesc"]);
						}
						if (!string.IsNullOrEmpty(sParam) && sParam.ToLower() == "true")
						{
							string sItemId = drv["iItemId"].ToString();
							string sLineId = drv["iLineId"].ToString();
							DateTime dtCreationDate = Convert.ToDateTime(drv["dtCreated"]);
							// The code is the creation second as two digits followed by the
							// encrypted digits of "1", that second and the line id; a second of 7
							// and line id 123 encrypt "107123" and prefix "07".
							string encrString = String.Format("{0}{1}{2}", 1.ToString(), dtCreationDate.Second.ToString("00"), sLineId);
							EzEncryptor en = new EzEncryptor();
							int iExtrasRealizeCodeOffSetMultiplyer = dtCreationDate.Second;
							string sExtrasRealizeCode = String.Format("{0}{1}", iExtrasRealizeCodeOffSetMultiplyer.ToString("00"), en.SoftlyEncryptDigits(encrString, iExtrasRealizeCodeOffSetMultiplyer));

							a.sRealizeCode = sExtrasRealizeCode;
						}

						a.dtValue = Convert.ToDateTime(drv["dtValue"]);

						a.sRemark = Convert.ToString(drv["sRemark"]);

						a.bCoupon = Convert.ToInt32(drv["bCoupon"]) == 1 ? true : false;
						if (a.bCoupon)
						{
							a.iCouponItemId = Convert.ToInt16(drv["iCouponItemId"]);
							// A coupon with no item id of its own falls back to the parent item
							// passed to Fill.
							if (a.iCouponItemId == 0)
								a.iCouponItemId = iParentItemId;
							a.iCouponId = Convert.ToInt16(drv["iCouponId"]);
							a.sCouponNo = drv["sCouponNo"].ToString();
						}



						// time meals
						if (EZCommon.CMisc.IsMeal(a.eExtraType))
						{
							// Meal extras get one timing row per date; the list is cleared first
							// so that repeated fills do not duplicate rows.
							DataSet dsTiming = _DBInterface.dsReservationFormAddsTiming(iItemId, a.iLineId);
							a.lstMealsTiming.Clear();
							for (int ix = 0; ix < dsTiming.Tables[0].Rows.Count; ix++)
							{
								BCMealTimingLine mline = new CMealTimingLine();
								mline.iItemId = iItemId;
								mline.iAddsLineId = a.iLineId;
								mline.dtDate = Convert.ToDateTime(dsTiming.Tables[0].Rows[ix]["dtDate"]);
								mline.iAdults = Convert.ToInt16(dsTiming.Tables[0].Rows[ix]["iAdults"]);
								mline.iChilds = Convert.ToInt16(dsTiming.Tables[0].Rows[ix]["iChilds"]);
								a.lstMealsTiming.Add(mline);
							}
						}
						// activities
						if (Convert.ToBoolean(drv["bIsActivity"]))
						{
							// Created on first need and then loaded for this extra's item and
							// line.
							if (a.lstActivities == null) a.lstActivities = new ClstActivities(_DBInterface);
							a.lstActivities.LoadFromDB(a.iItemId, a.iLineId);
						}




						// packages
						a.bIsPackageHeader = Convert.ToBoolean(drv["bIsPackageHeader"]);
						a.iPackageId = Convert.ToInt16(drv["iPackageId"]);
						a.iPackageParentLineId = Convert.ToInt32(drv["iPackageParentLineId"]);
						a.bBonPrinted = Convert.ToBoolean(drv["bBonPrinted"]);


						a.iSubItemId = Convert.ToInt32(drv["iSubItemId"]);

						// conjoint arrangement
						a.iRoomId = Convert.ToInt16(drv["iRoomId"]);

						// additional adds fields
						a.iReservationLineId = Convert.ToInt32(drv["iReservationLineId"]);
						a.bTuristNoVat = Convert.ToBoolean(drv["bTuristNoVat"]);

						a.iPriceCategory = Convert.ToInt16(drv["iPriceCategory"]);

						bIsHH = false;
						try
						{
							bIsHH = Convert.ToBoolean(drv["bTiming"]);
						}
						catch
						{ }
						// For timing extras the raw sAdds text is kept as the time string.
						if (bIsHH)
						{
							a.sdtTime = Convert.ToString(drv["sAdds"]);
						}

						// handle all monthly payments
						if (bMonthly)
						{
							DataSet ds2;
							// Extras tied to a room line and reservation-level extras read their
							// monthly payments from different queries.
							if (a.iReservationLineId > 0)
								ds2 = _DBInterface.dsRoomMonthlyPayments_RoomExtras(iItemId, a.iLineId, eInvoiceType);
							else
								ds2 = _DBInterface.dsRoomMonthlyPayments_ResExtras(iItemId, a.iLineId, eInvoiceType);

							for (int k = 0; ds2 != null && k < ds2.Tables[0].Rows.Count; k++)
							{
								CResMonthlyPaymentLine l = new CResMonthlyPaymentLine();
								l.iPaymentIndex = Convert.ToInt32(ds2.Tables[0].Rows[k]["iPaymentIndex"]);
								try
								{
									// An unreadable amount leaves the line's default amount.
									l.cAmount = Convert.ToDecimal(ds2.Tables[0].Rows[k]["sValue"]);
								}
								catch { }
								decimal def1 = new decimal(); def1 = 0;
								try
								{
									def1 = Convert.ToDecimal(ds2.Tables[0].Rows[k]["cPaid_ByClient"]);
								}
								catch
								{
								}
								// A positive client payment takes priority. Otherwise an invoice
								// id, if present and positive, marks the whole amount as paid.
								if (def1 > 0)
								{
									l.cPaid_ByClient = def1;
									l.iInvoiceInternalKey = 999999999;
								}
								else
								{
									if (!ds2.Tables[0].Rows[k].IsNull("iInvoiceId"))
										l.iInvoiceInternalKey = Convert.ToInt32(ds2.Tables[0].Rows[k]["iInvoiceId"]);
									if (l.iInvoiceInternalKey > 0)
										l.cPaid_ByClient = l.cAmount;
								}


								// Payment index counts months from the extra's date; on
								// coordinated plans later payments move to the 1st. Day 15 with
								// index 2 gives day 15 two months on, then AddDays(-15 + 1) gives
								// day 1 of that month. Index 0 keeps its date.
								l.dtDate = a.dtValue.AddMonths(l.iPaymentIndex);

								if (bMnthlyPay_CoordinatePayments && l.iPaymentIndex > 0) l.dtDate = l.dtDate.AddDays(-1 * l.dtDate.Day + 1);

								if (a.lstMonthlyPayments == null) a.lstMonthlyPayments = new ArrayList();
								a.lstMonthlyPayments.Add(l);
							}
						}

						// if it's a sub-item extra, add it to room's lstAdds
						if (a.iResLineId < 99)
						{
							// get the current extra's sub-item (reservation room)
							int iIndex = alReservationLinesLinkedListIds.IndexOf(a.iResLineId);
							CSubItem si = null;

							// find the sub-item with the matched sub-item ID (isn't the case if it's a cycled reservation)
							if (iIndex >= 0) si = (CSubItem)lstSubItems[iIndex];
							if (si != null && si.iLineId != a.iReservationLineId)
							{
								si = null;
								iIndex = alReservationLinesLinkedListIds.IndexOf(a.iResLineId, iIndex + 1);
								if (iIndex >= 0) si = (CSubItem)lstSubItems[iIndex];
							}

							// if the index is valid, the sub item is valud and the IDs match - that's the right sub-item!
							if (iIndex >= 0 && si != null && si.iLineId == a.iReservationLineId) lstSubItems[iIndex].lstAdds.Add(a);
							else
							{
								// if not - it's the last res-line (previous reservation and not found)
								lstSubItems[lstSubItems.Count - 1].lstAdds.Add(a);
							}
						}
						else
						{
							// Every extra not matched to a room goes into the reservation-level
							// list.
							lstAdds.Add(a);
						}
					}

				}
				catch (Exception) { bRetVal = false; }
				
				//sort adds in subitems
				try
				{


					// Sorting runs after every extra is attached, and errors here are ignored so
					// that they cannot fail an otherwise good fill.
					for (int i = 0; lstSubItems != null && i < lstSubItems.Count; i++)
					{
						SortAddsList(ref lstSubItems[i].lstAdds);
					}

					SortAddsList(ref lstAdds);
				}
				catch (Exception) { }




				// Active-day bookings are kept only if every distinct start~end date pair holds
				// the same number of rooms.
				if (iActiveDays > 0)
				{
					// testing if bookings are conjoint, compacted this time
					bool testConjoint = true;
					short iRoomsInBooking = lstSubItems_GroupBy[0].iRooms;

					ArrayList arrPeriod = null;
					ArrayList arrIsCompact = null;
					CDateTime dt1 = new CDateTime();
					dt1.SetDate(sDate);
					DateTime start = dt1.dtDate;
					DateTime end = start.AddDays(iNights - 1);

					CMisc.FillActiveDaysPeriods(start, end, iActiveDays, ref arrPeriod, ref arrIsCompact);



					try
					{
						// Counts room lines per "start~end" key; counts of 2 and 2 pass, 2 and 1
						// fail, and a read error also fails the test.
						DataView dvList = _DBInterface.dsReservationFormLines(iItemId, eLineType, iOrderId, iLang).Tables[0].DefaultView;
						Dictionary<string, int> dc = new Dictionary<string, int>();
						foreach (DataRowView drCur in dvList)
						{
							string sKey = String.Format("{0}~{1}", Convert.ToDateTime(drCur["dtStart"]).ToShortDateString(), Convert.ToDateTime(drCur["dtEnd"]).ToShortDateString());
							if (!dc.ContainsKey(sKey))
								dc.Add(sKey, 0);

							dc[sKey] = Convert.ToInt32(dc[sKey]) + 1;
						}

						int iRooms = 0;
						foreach (KeyValuePair<string, int> kv in dc)
						{
							if (iRooms == 0) iRooms = kv.Value;
							if (kv.Value != iRooms) testConjoint = false;
						}
					}
					catch { testConjoint = false; }

					// A failed test drops the booking back to an ordinary one with no active days.
					if (!testConjoint)
					{
						eResMode = FormResMode_t.Search_Results;
						iActiveDays = 0;
					}

				}

				// 3. Property owner remark
				CtblRemarkLine ctrl;
				// Structure and kitchen remarks exist only for name lines; an empty remark leaves
				// the field's current value.
				if (eLineType == eOrderLineType_t.NameLine)
				{
					ctrl = new CtblRemarkLine(_DBInterface);
					ctrl.etblTextRefType = etblTextRefType_t.structure;
					ctrl.iItemId = iItemId;
					ctrl.iRefId = iOrderId;
					ctrl.LoadFromDB();
					if (ctrl.sRemark != null && ctrl.sRemark.Length > 0) sPropertyOwnerRemark = ctrl.sRemark;

					// -- kitchen remark -- //
					ctrl = new CtblRemarkLine(_DBInterface);
					ctrl.etblTextRefType = etblTextRefType_t.Kitchen;
					ctrl.iItemId = iItemId;
					ctrl.iRefId = iOrderId;
					ctrl.LoadFromDB();
					if (ctrl.sRemark != null && ctrl.sRemark.Length > 0) sKitchenRemark = ctrl.sRemark;
				}

				// 4. Additional reservation terms (header)
				ctrl = new CtblRemarkLine(_DBInterface);
				// The header terms text is chosen by line type, with a separate kind for lines
				// that are neither name lines nor proposals.
				if (eLineType == eOrderLineType_t.NameLine) ctrl.etblTextRefType = etblTextRefType_t.NameLine_AdditionalReservationTerms_Header;
				else if (eLineType == eOrderLineType_t.Proposal) ctrl.etblTextRefType = etblTextRefType_t.Proposal_AdditionalReservationTerms_Header;
				else ctrl.etblTextRefType = etblTextRefType_t.otherLine_AdditionalReservationTerms_Header;
				ctrl.iItemId = iItemId;
				ctrl.iRefId = iOrderId;
				ctrl.LoadFromDB();
				if (ctrl.sRemark != null && ctrl.sRemark.Length > 0) sAdditionalReservationTerms_Header = ctrl.sRemark;

				// 5. Additional reservation terms (body)
				CtblTextLine ctl = new CtblTextLine(_DBInterface);
				// The body is read through CtblTextLine with the same line-type choice; only
				// non-empty text replaces the field.
				if (eLineType == eOrderLineType_t.NameLine) ctl.etblTextRefType = etblTextRefType_t.NameLine_AdditionalReservationTerms_Header;
				else if (eLineType == eOrderLineType_t.Proposal) ctl.etblTextRefType = etblTextRefType_t.Proposal_AdditionalReservationTerms_Header;
				else ctl.etblTextRefType = etblTextRefType_t.otherLine_AdditionalReservationTerms_Header;
				ctl.iItemId = iItemId;
				ctl.iRefId = iOrderId;
				ctl.LoadFromDB();
				if (ctl.sText != null && ctl.sText.Length > 0) sAdditionalReservationTerms_Body = ctl.sText;

				//Quotation Prices
				ctl = new CtblTextLine(_DBInterface);
				ctl.etblTextRefType = etblTextRefType_t.QuotationPrices;
				ctl.iItemId = iItemId;
				ctl.iRefId = iOrderId;
				ctl.LoadFromDB();
				// The price list is rebuilt from the stored text only when there is text; an empty
				// result leaves any earlier list in place.
				if (ctl.sText != null && ctl.sText.Length > 0)
				{
					QutationPriceList = new CManualResPrice_List();
					QutationPriceList.lst = new ArrayList();
					QutationPriceList.FromString(ctl.sText);

				}


				// Returns false if the header, the lines or any extra failed, even though the
				// remaining steps were still loaded.
				return bRetVal;

			}
			catch (Exception)
			{
				// An exception anywhere outside the inner catches stops loading at that point, and
				// fields already set keep their values.
				bRetVal = false;
			}

			return bRetVal;
		}

	}
}
