/*
 * Resolves the cash-desk (Kupa) account for a tender. It builds parameter names of the form
 * KupaAcc_tender_currency, or KupaAcc_tender_cctype_currency for card types, and reads them
 * through GetParam. When a name yields nothing, it falls back through lower currency codes. It
 * also falls back from a branch to the original item, and from card type 6 to card type 2. Every
 * lookup result, empty ones included, is cached in _lstAccKupa under "itemId~name", so later calls
 * on the same instance with the same names skip the database.
 */
using System.Collections.Generic;
using EZCommon;

namespace GalvaRix.HashExport
{
    public class CAccKupa 
    {
        private BCDBInterface _DBInterface;

        /// <summary>
        /// Maps "itemId~parameter name" to the account found. A miss is stored as an empty string,
        /// so negative results are cached too.
        /// </summary>
        private Dictionary<string, string> _lstAccKupa = new Dictionary<string, string>();

        public CAccKupa(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        public string GetAccKupa(short iItemId, short iBranchId, short iTenderId,
            short iCurrency, short iCCType)
        {
            string sAcc = "";
            string sKey = "";

            // Tender 3 with card type 0 is looked up as card type 1, and with type 7 as type 5. A
            // credit tender therefore never takes the no-card branch below.
            if (iTenderId == 3 /*credit*/ && iCCType == 0 /*No CC*/) iCCType = 1; //Internal payment
            if (iTenderId == 3 /*credit*/ && iCCType == 7 /*ProgressivePayement in CCSF*/) iCCType = 5; //Internal payment
            // Currency codes above 3 collapse to 4, e.g. currency 7 is looked up as _4 first;
            // iCurrency keeps the raw code for the type-6 test further down.
            short iCurrencyP = iCurrency;
            if (iCurrencyP > 3) iCurrencyP = 4; // In Israel we have 1,2,3 נוספים , more then is other מט"ח
            string sExpr = "";

            int iLoop = 1;
            short iItemIdOrg = iItemId;
            // When a positive branch id differs from the item, two passes run: the branch id
            // first, then the original item. The loop condition stops at the first pass that finds
            // an account.
            if (iItemId != iBranchId && iBranchId > 0)
                iLoop = 2;

            for (int i = 0; i < iLoop && sAcc.Length == 0; i++)
            {
                if (iLoop == 1)
                    iItemId = iItemIdOrg;
                else
                    iItemId = (i == 0 ? iBranchId : iItemIdOrg);

                if (iCCType == 0)//No CC
                {
                    // Example: tender 1, currency 2 on item 5 gives parameter KupaAcc_1_2 and
                    // cache key 5~KupaAcc_1_2.
                    sExpr = "KupaAcc_" + iTenderId.ToString() + "_" + iCurrencyP.ToString();
                    sKey = iItemId.ToString() + "~" + sExpr;
                    if (_lstAccKupa.ContainsKey(sKey) == false)
                    {
                        sAcc = _DBInterface.GetParam(iItemId, sExpr);
                        if (sAcc == null)
                            sAcc = "";
                        // When the branch pass finds nothing, the original item's parameter of the
                        // same name is tried. The result is cached under the branch's key.
                        if (sAcc.Length == 0 && iItemId == iBranchId)
                        {
                            sAcc = _DBInterface.GetParam(iItemIdOrg, sExpr);
                            if (sAcc == null)
                                sAcc = "";
                        }
                        _lstAccKupa.Add(sKey, sAcc);
                    }
                    sAcc = _lstAccKupa[sKey];
                    // Walks down through lower currency codes until an account is found or code 0
                    // has been tried; starting at 2 it tries _1 and then _0. iCurrencyP is
                    // decremented in place.
                    while (sAcc.Length == 0 && iCurrencyP > 0)
                    {
                        sExpr = "KupaAcc_" + iTenderId.ToString() + "_" + (--iCurrencyP).ToString();
                        sKey = iItemId.ToString() + "~" + sExpr;
                        if (_lstAccKupa.ContainsKey(sKey) == false)
                        {
                            sAcc = _DBInterface.GetParam(iItemId, sExpr);
                            if (sAcc == null)
                                sAcc = "";
                            if (sAcc.Length == 0 && iItemId == iBranchId)
                            {
                                sAcc = _DBInterface.GetParam(iItemIdOrg, sExpr);
                                if (sAcc == null)
                                    sAcc = "";
                            }
                            _lstAccKupa.Add(sKey, sAcc);
                        }
                        sAcc = _lstAccKupa[sKey];
                    }
                }
                else
                {
                    // Card tenders put the card type in the name, e.g. tender 3, card type 2,
                    // currency 1 gives KupaAcc_3_2_1.
                    sExpr = "KupaAcc_" + iTenderId.ToString() + "_" + iCCType.ToString() + "_" + iCurrencyP.ToString();
                    sKey = iItemId.ToString() + "~" + sExpr;
                    if (_lstAccKupa.ContainsKey(sKey) == false)
                    {
                        sAcc = _DBInterface.GetParam(iItemId, sExpr);
                        if (sAcc == null)
                            sAcc = "";
                        if (sAcc.Length == 0 && iItemId == iBranchId)
                        {
                            sAcc = _DBInterface.GetParam(iItemIdOrg, sExpr);
                            if (sAcc == null)
                                sAcc = "";
                        }
                        _lstAccKupa.Add(sKey, sAcc);
                    }
                    sAcc = _lstAccKupa[sKey];
                    
                    // For card type 6 with a nonzero raw currency, an empty result retries as card
                    // type 2 at the same currency code. iCCType stays 2 afterwards, so the
                    // currency walk below also uses type 2.
                    if(sAcc == "" && iCCType == 6 && iCurrency > 0 && sAcc == "" && iCCType == 6)
                    { //If it is Mashtanta, try the account of credit card type 2
                        iCCType = 2;
                        sExpr = "KupaAcc_" + iTenderId.ToString() + "_" + iCCType.ToString() + "_" + iCurrencyP.ToString();
                        sKey = iItemId.ToString() + "~" + sExpr;
                        if (_lstAccKupa.ContainsKey(sKey) == false)
                        {
                            sAcc = _DBInterface.GetParam(iItemId, sExpr);
                            if (sAcc == null)
                                sAcc = "";
                            if (sAcc.Length == 0 && iItemId == iBranchId)
                            {
                                sAcc = _DBInterface.GetParam(iItemIdOrg, sExpr);
                                if (sAcc == null)
                                    sAcc = "";
                            }
                            _lstAccKupa.Add(sKey, sAcc);
                        }
                        sAcc = _lstAccKupa[sKey];
                    }

                    // Same downward currency walk as in the no-card branch, with the card type
                    // kept in each name.
                    while (sAcc.Length == 0 && iCurrencyP > 0)
                    {
                        sExpr = "KupaAcc_" + iTenderId.ToString() + "_" + iCCType.ToString() + "_" + (--iCurrencyP).ToString();
                        sKey = iItemId.ToString() + "~" + sExpr;
                        if (_lstAccKupa.ContainsKey(sKey) == false)
                        {
                            sAcc = _DBInterface.GetParam(iItemId, sExpr);
                            if (sAcc == null)
                                sAcc = "";
                            if (sAcc.Length == 0 && iItemId == iBranchId)
                            {
                                sAcc = _DBInterface.GetParam(iItemIdOrg, sExpr);
                                if (sAcc == null)
                                    sAcc = "";
                            }
                            _lstAccKupa.Add(sKey, sAcc);
                        }
                        sAcc = _lstAccKupa[sKey];
                    }
                }
                // Looks up the name sExpr last held, through the same cache and branch fallback.
                if (sAcc.Length == 0) //no local currency
                {
                    sKey = iItemId.ToString() + "~" + sExpr;
                    if (_lstAccKupa.ContainsKey(sKey) == false)
                    {
                        sAcc = _DBInterface.GetParam(iItemId, sExpr);
                        if (sAcc == null)
                            sAcc = "";
                        if (sAcc.Length == 0 && iItemId == iBranchId)
                        {
                            sAcc = _DBInterface.GetParam(iItemIdOrg, sExpr);
                            if (sAcc == null)
                                sAcc = "";
                        }
                        _lstAccKupa.Add(sKey, sAcc);
                    }
                    sAcc = _lstAccKupa[sKey];
                }
                // A type-6 lookup still empty here is retried as card type 2 at the current,
                // possibly lowered, currency code. This happens for example with raw currency 0,
                // where the earlier retry was skipped.
                if (sAcc == "" && iCCType == 6)
                { //If it is Mashtanta, try the account of credit card type 2
                    iCCType = 2;
                    sExpr = "KupaAcc_" + iTenderId.ToString() + "_" + iCCType.ToString() + "_" + iCurrencyP.ToString();
                    sKey = iItemId.ToString() + "~" + sExpr;
                    if (_lstAccKupa.ContainsKey(sKey) == false)
                    {
                        sAcc = _DBInterface.GetParam(iItemId, sExpr);
                        if (sAcc == null)
                            sAcc = "";
                        if (sAcc.Length == 0 && iItemId == iBranchId)
                        {
                            sAcc = _DBInterface.GetParam(iItemIdOrg, sExpr);
                            if (sAcc == null)
                                sAcc = "";
                        }
                        _lstAccKupa.Add(sKey, sAcc);
                    }
                    sAcc = _lstAccKupa[sKey];
                }
            }

            // The result is an empty string, never null, when no name yields an account, because
            // every GetParam null is turned into "" before caching.
            return sAcc;
        }
    }
}
