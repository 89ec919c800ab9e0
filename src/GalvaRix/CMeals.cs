/*
 * Caches, for one item, a two-way mapping between meal extra ids and meal codes read from the
 * database. Any extra that has no code yet gets a new one, saved as a join line, and then the
 * lists are reloaded. Lookups fill the lists on first use and pair the entries by their shared
 * index. The struct totals meal headcounts.
 */
using EZCommon;
using System;
using System.Collections;
using System.Data;

namespace GalvaRix
{
	/// <summary>
	/// Counts are split into extras and those included in the price. iPersons and its variants
	/// leave infants out.
	/// </summary>
	public struct ST_MealPersons
	{
		public int iMealType;
		public int iAdults_Extras;
		public int iChilds_Extras;
		public int iInfants_Extras;
		public int iAdults_IncludeInPrice;
		public int iChilds_IncludeInPrice;
		public int iInfants_IncludeInPrice;
		public int iAdults { get { return iAdults_Extras + iAdults_IncludeInPrice; } }
		public int iChilds { get { return iChilds_Extras + iChilds_IncludeInPrice; } }
		public int iInfants { get { return iInfants_Extras + iInfants_IncludeInPrice; } }
		public int iPersons { get { return iAdults + iChilds; } }
		public int iPersons_Extras { get { return iAdults_Extras + iChilds_Extras; } }
		public int iPersons_IncludeInPrice { get { return iAdults_IncludeInPrice + iChilds_IncludeInPrice; } }
	}


	public class CMealsCodes
	{
		private BCDBInterface _DBInterface;
		/// <summary>
		/// Runs parallel to lstCodesId: the extra at index i has the code at index i.
		/// </summary>
		public ArrayList lstExtraId;
		public ArrayList lstCodesId;
		/// <summary>
		/// Persists across calls on this instance and rises once per Fill that meets uncoded rows,
		/// so at most one reload ever follows.
		/// </summary>
		private int _iFillTryCount;

		public CMealsCodes(BCDBInterface a_DBInterface)
		{
			_DBInterface = a_DBInterface;
		}

		public void Fill(Int16 iItemId)
		{

			DataSet _dsMeals;
			Int32 iExtraId, iMealCode, iNextCode = 0;
			Int32 iZeroCodeCount = 0;
			Boolean bZero = false;

			if (lstExtraId == null)
			{
				lstExtraId = new ArrayList();
				lstCodesId = new ArrayList();
			}
			else
			{
				lstExtraId.Clear();
				lstCodesId.Clear();
			}

			_dsMeals = _DBInterface.dsMealsCode(iItemId);

			for (int i = 0; i < _dsMeals.Tables[0].Rows.Count; i++)
			{
				DataRow dr = _dsMeals.Tables[0].Rows[i];
				iExtraId = Convert.ToInt32(dr["iExtraId"]);
				iMealCode = Convert.ToInt32(dr["iMealCode"]);
				if (i == 0)
				{
					iNextCode = iMealCode;
				}

				if (iZeroCodeCount == 0 && iMealCode == 0)
				{    //No-Value
					CtblJoinLine tbl = new CtblJoinLine(_DBInterface);
					tbl.bActive = true;
					tbl.eJoinType = eJoinType_t.MealExtra;
					tbl.iItemId = iItemId;
					tbl.iLeftId = iExtraId;

					// New codes continue from the first row's code; if that code was 0, numbering
					// starts after 3, giving 4, then 5.
					if (iNextCode == 0) iNextCode = 3; //Start

					tbl.iRightId = ++iNextCode;
					tbl.InsUpd();
					if (!bZero) _iFillTryCount++;
					bZero = true;
				}
				else
				{
					lstExtraId.Add(iExtraId);
					lstCodesId.Add(iMealCode);
				}
			}
			if (bZero && _iFillTryCount < 2)
			{ //No-Value
				Fill(iItemId);
			}
		}

		public Int32 iMealCode(Int16 iItemId, Int32 iExtraId)
		{
			if (lstExtraId == null)
			{
				Fill(iItemId);
			}
			// The result is 0 when the extra is unknown or still uncoded.
			int i = lstExtraId.IndexOf(iExtraId);
			if (i > -1)
			{
				return Convert.ToInt32(lstCodesId[i]);
			}
			return 0; //Failed
		}

		public Int16 iExtraId(Int16 iItemId, Int32 iMealCode)
		{
			if (lstExtraId == null)
			{
				Fill(iItemId);
			}
			int i = lstCodesId.IndexOf(iMealCode);
			if (i > -1)
			{
				return Convert.ToInt16(lstExtraId[i]);
			}
			return 0; //Failed
		}
	}

	public class CMealTimingLine : BCMealTimingLine
	{
		public bool InsUpd(BCDBInterface _DBInterface, int iIndexOnList)
		{
			return _DBInterface.InsUpdAddsMealsTiming(this, iIndexOnList);
		}
	}
}
