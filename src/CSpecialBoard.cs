/*
 * Converts special-board definitions to and from delimited text stored in the item's
 * "SpecialBoards" parameter. Boards are separated by "@". A board uses the "#" layout
 * `id#desc#short#active#count#meals` when it contains "#", and otherwise
 * `id~desc~short~meal~meal...`. Each meal is `extraId^extraType^flag`. BCSpecialBoards parses the
 * parameter at construction into a dictionary keyed by board id, and ToString writes only the "#"
 * layout.
 */
using EZCommon;
using System;
using System.Collections;
using System.Collections.Generic;

namespace GalvaRix
{
    /// <summary>
    /// One meal entry; in the text the order is extra id, extra type, flag.
    /// </summary>
    public class CMealParams
    {
        public Int16 iExtraType;
        public Int16 iExtraId;
        public Int16 iMealFlag;
    }

    public class CSpecialBoard
    {
        public Int16 iBoardId;
        public string sBoardDesc;
        public string sBoardShortDesc;
        /// <summary>
        /// Holds CMealParams objects, which ToString casts back when writing.
        /// </summary>
        public ArrayList aMeals = new ArrayList();

        public bool bActive = true;

        /// <summary>
        /// E.g. "5#Dinner#D#True#2#10^1^0~11^2^1" gives board 5, active, with two meals. A bad meal
        /// part is skipped, but a bad header throws to the caller.
        /// </summary>
        public void FromString(string sValue)
        {
            
            if (sValue.Contains("#"))
            {
                string[] aParams = sValue.Split(Convert.ToChar("#"));

                int i = 0;

                iBoardId = Convert.ToInt16(aParams[i++].ToString());
                sBoardDesc = aParams[i++].ToString();
                sBoardShortDesc = aParams[i++].ToString();
                // Active only when the text equals `true.ToString()`, i.e. "True"; any other text
                // means inactive.
                bActive = (aParams[i++].ToString() == true.ToString());

                // The count decides how many "~" parts are read: parts beyond it are ignored, and
                // if it exceeds the parts, the out-of-range reads are caught and skipped.
                Int16 iCount = Convert.ToInt16(aParams[i++].ToString());

                string[] aStr = aParams[i++].Split(Convert.ToChar("~"));

                for (int j = 0; j < iCount; j++)
                {
                    try
                    {
                        string[] aStr2 = aStr[j].Split(Convert.ToChar("^"));
                        CMealParams m = new CMealParams();
                        m.iExtraId = Convert.ToInt16(aStr2[0]);
                        m.iExtraType = Convert.ToInt16(aStr2[1]);
                        m.iMealFlag = Convert.ToInt16(aStr2[2]);

                        aMeals.Add(m);
                    }
                    catch
                    { }
                }
            }
            else
            {
                // This layout has no active field, so `bActive` keeps its default of true.
                string[] aParams = sValue.Split(Convert.ToChar("~"));

                iBoardId = Convert.ToInt16(aParams[0].ToString());
                sBoardDesc = aParams[1].ToString();
                sBoardShortDesc = aParams[2].ToString();

                for (int i = 0; i < (aParams.Length - 3); i++)
                {
                    try
                    {
                        string[] aStr = aParams[i + 3].Split(Convert.ToChar("^"));
                        CMealParams m = new CMealParams();
                        m.iExtraId = Convert.ToInt16(aStr[0]);
                        m.iExtraType = Convert.ToInt16(aStr[1]);
                        m.iMealFlag = Convert.ToInt16(aStr[2]);

                        aMeals.Add(m);
                    }
                    catch
                    { }
                }
            }

        }

        /// <summary>
        /// Always writes the "#" layout, e.g. board 5 with no meals gives "5#Dinner#D#True#0#".
        /// </summary>
        public override string ToString()
        {
            string sRes = iBoardId.ToString() + "#" + sBoardDesc + "#" + sBoardShortDesc + "#" + bActive.ToString();
            int _iCount = 0;
            for (int i = 0; (aMeals != null) && (i < aMeals.Count); i++)
            {
                _iCount++;
            }

            sRes = sRes + "#" + _iCount.ToString() + "#";
            for (int i = 0; (aMeals != null) && (i < aMeals.Count); i++)
            {

                CMealParams m = (CMealParams)aMeals[i];
                sRes = sRes + (i > 0 ? "~" : "") + m.iExtraId.ToString() + "^" + m.iExtraType.ToString() + "^" + m.iMealFlag.ToString();

            }


            return sRes;
        }



    }

    public class BCSpecialBoards
    {
        /// <summary>
        /// Keyed by board id; FromString only adds to it, so a repeated FromString merges into the
        /// existing entries.
        /// </summary>
        public Dictionary<Int16, CSpecialBoard> _dicSpecialBoard = new Dictionary<Int16, CSpecialBoard>();
        protected BCDBInterface _DBInterface;
        protected Int16 _iItemId;

        public enum eMealFlag_t
        {
            Today = 0,
            Tomorrow = 1
        }

        /// <summary>
        /// Has no database or item; the dictionary starts empty until FromString is called.
        /// </summary>
        public BCSpecialBoards()
        {

        }
        public BCSpecialBoards(BCDBInterface a_DBInterface, Int16 a_iItemId)
        {
            _DBInterface = a_DBInterface;
            _iItemId = a_iItemId;

            string sValue = _DBInterface.GetParamLong(_iItemId, "SpecialBoards");
            if (sValue == null)
            {
                // A missing parameter becomes "", which parses to one part that fails and is
                // caught, leaving no boards.
                sValue = "";
            }
            FromString(sValue);
        }

        /// <summary>
        /// Each "@" part is parsed separately. Unparseable parts are skipped, and so is a repeated
        /// board id, because Dictionary.Add throws; the first occurrence is kept.
        /// </summary>
        public void FromString(string sValue)
        {
            string[] b = sValue.Split(Convert.ToChar("@"));

            for (int i = 0; i < b.Length; i++)
            {
                try
                {
                    CSpecialBoard s = new CSpecialBoard();
                    s.FromString(b[i]);
                    _dicSpecialBoard.Add(s.iBoardId, s);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Serialises the dictionary passed in, not `_dicSpecialBoard`, joined with "@"; any
        /// exception, such as a non-CMealParams meal, yields "" for the whole string.
        /// </summary>
        public string ToString(Dictionary<Int16, CSpecialBoard> _dicSpecialBoards)
        {
            string sRes = "";
            try
            {
                foreach (KeyValuePair<Int16, CSpecialBoard> entry in _dicSpecialBoards)
                {
                    CSpecialBoard s = entry.Value;
                    if (sRes.Length > 0)
                    {
                        sRes += "@";
                    }

                    sRes += s.ToString();
                }

            }
            catch
            {
                return "";
            }

            return sRes;
        }

        /// <summary>
        /// Returns null when the board id is not loaded.
        /// </summary>
        public CSpecialBoard GetBoard(Int16 iBoardId)
        {

            if (_dicSpecialBoard.ContainsKey(iBoardId))
            {
                return _dicSpecialBoard[iBoardId];
            }
            else
            {
                return null;
            }
        }


    }
}
