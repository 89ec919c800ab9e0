/*
 * Holds the settings for the bookkeeping export, read from parameters stored for the invoice item.
 * The constructor keeps the database interface and invoice item and loads the currency list.
 * InitParams must then be called to fill the other fields. Most boolean flags become true only
 * when the stored text equals true.ToString(). Numeric and Convert.ToBoolean reads swallow parse
 * errors and keep the field's current value or a fixed fallback. Some settings drive others:
 * bDosYomanZar forces bHashDos and the Zoom software type, and bHashDos picks the default file
 * encodings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EZCommon;

namespace GalvaRix.HashExport
{
    public class CBookKeepingExportParams
    {
        private BCDBInterface _DBInterface;
        private short _iInvoiceItemId;
        public string sAccClient_NoNeedVat;
        public string sAccClient_MustVat;
        public string sAccVat;

        public string sAccIncome_MustVat;
        public string sAccIncome_NoNeedVat;
        /// <summary>
        /// These start as empty strings, but InitParams turns an empty parameter into null, so an
        /// unset account reads as null afterwards.
        /// </summary>
        public String sAccDebit1 = "";
        public String sAccDebit2 = "";
        public String sAccCredit2 = "";

        public bool bReverseHeb = true;
        /// <summary>
        /// Set at the end of InitParams: every client gets an account when client lists are
        /// exported, otherwise depending on bOpenAccForCompanies.
        /// </summary>
        public eClientAcc_Mode_t eClientAcc_Mode;
        public int iAddNumberToClientId;


        public bool bExportBankDeposits = true;
        public bool bHashDos;
        public bool bDosYomanZar;
        public bool bMustUseProfitCenter;
        public bool bHashOneInvLine;
        public bool bSapareateValueDate_OnCCPayments;
        public bool bAccMain_NoVat;
        public bool bRef2_iOrderId;
        public bool bRef2_sCheckNo;
        public bool bRef3_iRoomId;

        public bool bAllVatInOneLine;
        public bool bHash_KupaAccAsClientAcc;
        public bool bEshkol_MoveType_ForeachLine;
        public bool bHashExportProfitCenter = false;
        public bool bHashReductionByAccs = false;


        public string sAcc_NikuyMasBamakor = "";
        public string sHash_sCompanyCode = "";
        public string sHashMoveType_0;
        public string sHashMoveType_1;
        public string sHashMoveType_2;
        public string sHashMoveType_3;

        public String sFileName;

        public bool bExportClientsList;
        /// <summary>
        /// InitParams overwrites this in a fixed order: Zoom, BosaNova, One, NextERP. The last
        /// matching flag wins, so with both bOne and bNextERP set the result is NextERP.
        /// </summary>
        public eBookKeeperSoftware_t eBookKeeperSoftware = eBookKeeperSoftware_t.Hahsvshevet;
        public bool bDorvabex = false;
        public bool bArdani;


        /// <summary>
        /// The DOs flags mirror whether the matching encoding is DOS-862; sEncoding only holds the
        /// raw parameter text or its fallback.
        /// </summary>
        public System.Text.Encoding MOVEIN_Encoding;
        public bool bMOVEIN_DOsEncoding;
        public System.Text.Encoding HESHIN_Encoding;
        public bool bHESHIN_DOsEncoding;
        public String sEncoding = "";

        public bool bIgnoreReciepts;

        public bool bCSV;

        public bool bMoveinX_CSV;
        public bool bMoveInY_CSV;

        public Dictionary<string, string> lstRoomsNames;

        //we need to identiy a default tender Hash
        public short iHPIndex;

        // how does your system holds the number of the currency of the country?
        public short iCountryCurrency;
        /// <summary>
        /// Built by the constructor for the invoice item, so it is ready before InitParams runs.
        /// </summary>
        public CCurrencyList CurrencyList;
        public bool bTreatdtValueAsdtDoc;
        public string sBankKupa = "";

        public CBookKeepingExportParams(BCDBInterface a_DBInterface, short a_iInvoiceItemId)
        {
            _DBInterface = a_DBInterface;
            _iInvoiceItemId = a_iInvoiceItemId;
            CurrencyList = new CCurrencyList(_DBInterface, _iInvoiceItemId);

        }

        public void InitParams()
        {
            // The same three HashAcc parameters are read again below into the client and VAT
            // fields, which keep empty strings instead of null.
            sAccDebit1 = _DBInterface.GetParam(_iInvoiceItemId, "HashAcc_0");
            sAccDebit2 = _DBInterface.GetParam(_iInvoiceItemId, "HashAcc_1");
            sAccCredit2 = _DBInterface.GetParam(_iInvoiceItemId, "HashAcc_2");
            // An empty parameter becomes null; a null from GetParam also stays null.
            if (sAccDebit1 == "") sAccDebit1 = null;
            if (sAccDebit2 == "") sAccDebit2 = null;
            if (sAccCredit2 == "") sAccCredit2 = null;


            // Flags compare against true.ToString(), which is "True". String == is case-sensitive,
            // so a stored "true" reads as false.
            bHashExportProfitCenter = _DBInterface.GetParam(_iInvoiceItemId, "bHashExportProfitCenter") == true.ToString();

            sAccClient_NoNeedVat = _DBInterface.GetParam(_iInvoiceItemId, "HashAcc_1");
            sAccClient_MustVat = _DBInterface.GetParam(_iInvoiceItemId, "HashAcc_0");
            sAccVat = _DBInterface.GetParam(_iInvoiceItemId, "HashAcc_2");
            sAccIncome_MustVat = _DBInterface.GetParam(_iInvoiceItemId, "sAccIncome_MustVat");
            sAccIncome_NoNeedVat = _DBInterface.GetParam(_iInvoiceItemId, "sAccIncome_NoNeedVat");

            sAcc_NikuyMasBamakor = _DBInterface.GetParam(_iInvoiceItemId, "HashAcc_3");
            if (sAcc_NikuyMasBamakor == null) sAcc_NikuyMasBamakor = "";

            bMustUseProfitCenter = _DBInterface.GetParam(_iInvoiceItemId, "bMustUseProfitCenter") == true.ToString();


            sEncoding = _DBInterface.GetParam(_iInvoiceItemId, "MOVEIN_Encoding");
            // A missing or empty MOVEIN_Encoding parameter leaves sEncoding at ISO-8859-8-I.
            if (sEncoding == null || sEncoding == "")
                sEncoding = "ISO-8859-8-I";

            bReverseHeb = _DBInterface.GetParam(_iInvoiceItemId, "bReverseHeb") == true.ToString();
            bSapareateValueDate_OnCCPayments =
                _DBInterface.GetParam(_iInvoiceItemId, "bSapareateValueDate_OnCCPayments") == true.ToString();
            bRef2_sCheckNo =
               _DBInterface.GetParam(_iInvoiceItemId, "bRef2_sCheckNo") == true.ToString();

            // Convert.ToBoolean reads "True"/"False" in any case and null as false. Any other text
            // throws, and the catch then sets bAccMain_NoVat to true.
            try
            {
                bAccMain_NoVat = Convert.ToBoolean(_DBInterface.GetParam(_iInvoiceItemId, "bAccMain_NoVat"));
            }
            catch
            {
                bAccMain_NoVat = true;
            }
            
            bHashDos = _DBInterface.GetParam(_iInvoiceItemId, "bHashDos") == true.ToString();
            bHashReductionByAccs =_DBInterface.GetParam(_iInvoiceItemId, "bHashReductionByAccs") == true.ToString();
            bDosYomanZar = _DBInterface.GetParam(_iInvoiceItemId, "bDosYomanZar") == true.ToString();
            // bDosYomanZar implies DOS output, which also makes both file encodings default to
            // DOS-862 below.
            if (bDosYomanZar)
                bHashDos = true;

            if (bDosYomanZar)
                eBookKeeperSoftware = eBookKeeperSoftware_t.Zoom;
            if (_DBInterface.GetParam(_iInvoiceItemId, "bBosaNova") == true.ToString())
                eBookKeeperSoftware = eBookKeeperSoftware_t.BosaNova;
            if (_DBInterface.GetParam(_iInvoiceItemId, "bOne") == true.ToString())
                eBookKeeperSoftware = eBookKeeperSoftware_t.One;
            if (_DBInterface.GetParam(_iInvoiceItemId, "bNextERP") == true.ToString())
                eBookKeeperSoftware = eBookKeeperSoftware_t.NextERP;

            bExportClientsList = _DBInterface.GetParam(_iInvoiceItemId, "bExportClientsList") == true.ToString();
            bHashOneInvLine = _DBInterface.GetParam(_iInvoiceItemId, "bHashOneInvLine") == true.ToString();

            try
            {
                // Same parse as bAccMain_NoVat, but unparsable text falls back to false.
                bDorvabex = Convert.ToBoolean(_DBInterface.GetParam(_iInvoiceItemId, "bDorvabex"));
            }
            catch
            {
                bDorvabex = false;
            }

            // Re-reads bReverseHeb so that an absent parameter means true. A present one is true
            // only when it equals "True". This replaces the value set earlier in the method.
            if (_DBInterface.GetParam(_iInvoiceItemId, "bReverseHeb") == null)
                bReverseHeb = true;
            else
                bReverseHeb = _DBInterface.GetParam(_iInvoiceItemId, "bReverseHeb") == true.ToString();

            bSapareateValueDate_OnCCPayments = _DBInterface.GetParam(_iInvoiceItemId, "bSapareateValueDate_OnCCPayments") == true.ToString();
            bMustUseProfitCenter = _DBInterface.GetParam(_iInvoiceItemId, "bMustUseProfitCenter") == true.ToString();


            bRef2_iOrderId = _DBInterface.GetParam(_iInvoiceItemId, "bRef2_iOrderId") == true.ToString();
            bRef2_sCheckNo = _DBInterface.GetParam(_iInvoiceItemId, "bRef2_sCheckNo") == true.ToString();
            bRef3_iRoomId = _DBInterface.GetParam(_iInvoiceItemId, "bRef3_iRoomId") == true.ToString();
            bAllVatInOneLine = _DBInterface.GetParam(_iInvoiceItemId, "bHash_AllVatInOneLine") == true.ToString();
            bHash_KupaAccAsClientAcc = _DBInterface.GetParam(_iInvoiceItemId, "bHash_KupaAccAsClientAcc") == true.ToString();
            bEshkol_MoveType_ForeachLine = _DBInterface.GetParam(_iInvoiceItemId, "bHash_Eshkol") == true.ToString();
            sHash_sCompanyCode = _DBInterface.GetParam(_iInvoiceItemId, "sHash_sCompanyCode");

            bIgnoreReciepts = _DBInterface.GetParam(_iInvoiceItemId, "bIgnoreReciepts") == true.ToString();
            bTreatdtValueAsdtDoc = _DBInterface.GetParam(_iInvoiceItemId, "bHash_TreatdtValueAsdtDoc") == true.ToString();

            // The encoding defaults from bHashDos. A nonempty MOVEIN_Encoding parameter then
            // overrides it: exactly "DOS-862" selects DOS, and any other text selects
            // ISO-8859-8-I.
            MOVEIN_Encoding = bHashDos ? System.Text.Encoding.GetEncoding("DOS-862") : System.Text.Encoding.GetEncoding("ISO-8859-8-I");
            bMOVEIN_DOsEncoding = bHashDos;


            // bCSV is set to true regardless of any stored parameter. Both Movein CSV flags share
            // one parameter.
            bCSV = true;
            bMoveinX_CSV = bMoveInY_CSV = _DBInterface.GetParam(_iInvoiceItemId, "bHash_Export_MoveinX_csv") == true.ToString();

            string s = _DBInterface.GetParam(_iInvoiceItemId, "MOVEIN_Encoding");
            if (s != null && s.Length > 0)
            {
                if (s == "DOS-862")
                {
                    MOVEIN_Encoding = System.Text.Encoding.GetEncoding("DOS-862");
                    bMOVEIN_DOsEncoding = true;
                }
                else
                {
                    MOVEIN_Encoding = System.Text.Encoding.GetEncoding("ISO-8859-8-I");
                    bMOVEIN_DOsEncoding = false;
                }
            }

            // Same pattern as MOVEIN: default from bHashDos, then overridden by a nonempty
            // HESHIN_Encoding parameter.
            HESHIN_Encoding = bHashDos ? System.Text.Encoding.GetEncoding("DOS-862") : System.Text.Encoding.GetEncoding("ISO-8859-8-I");
            bHESHIN_DOsEncoding = bHashDos;

            s = _DBInterface.GetParam(_iInvoiceItemId, "HESHIN_Encoding");
            if (s != null && s.Length > 0)
            {
                if (s == "DOS-862")
                {
                    HESHIN_Encoding = System.Text.Encoding.GetEncoding("DOS-862");
                    bHESHIN_DOsEncoding = true;
                }
                else
                {
                    HESHIN_Encoding = System.Text.Encoding.GetEncoding("ISO-8859-8-I");
                    bHESHIN_DOsEncoding = false;
                }
            }
            // Unlike its initializer of true, an absent bExportBankDeposits parameter turns the
            // deposit export off.
            if (_DBInterface.GetParam(_iInvoiceItemId, "bExportBankDeposits") == null)
                bExportBankDeposits = false;
            else
                bExportBankDeposits = _DBInterface.GetParam(_iInvoiceItemId, "bExportBankDeposits") == true.ToString();

            sHashMoveType_0 = _DBInterface.GetParam(_iInvoiceItemId, "HashMoveType_0");
            sHashMoveType_1 = _DBInterface.GetParam(_iInvoiceItemId, "HashMoveType_1");
            sHashMoveType_2 = _DBInterface.GetParam(_iInvoiceItemId, "HashMoveType_2");
            sHashMoveType_3 = _DBInterface.GetParam(_iInvoiceItemId, "HashMoveType_3");
            // A missing or empty move type falls back to a fixed default text for that slot.
            if (sHashMoveType_0 == null || sHashMoveType_0.Length == 0)
                sHashMoveType_0 = "חל";
            if (sHashMoveType_1 == null || sHashMoveType_1.Length == 0)
                sHashMoveType_1 = "חלפ";
            if (sHashMoveType_2 == null || sHashMoveType_2.Length == 0)
                sHashMoveType_2 = "חז";
            if (sHashMoveType_3 == null || sHashMoveType_3.Length == 0)
                sHashMoveType_3 = "חזפ";

            // The client-id offset is read only when client lists are exported. Null converts to
            // 0, and unparsable text leaves the field unchanged (0 on a new instance).
            if (bExportClientsList)
            {
                try
                {
                    iAddNumberToClientId = Convert.ToInt32(_DBInterface.GetParam(_iInvoiceItemId, "HashExp_iClientId_Add"));
                }
                catch { }
            }

            if (bExportClientsList)
                eClientAcc_Mode = eClientAcc_Mode_t.EachClientGetsAccount;
            else
            {
                // The bOpenAccForCompanies parse errors are swallowed, so bad text means
                // AllInOneAccount.
                bool bOpenAccForCompanies = false;
                try
                {
                    bOpenAccForCompanies = Convert.ToBoolean(_DBInterface.GetParam
                        (_iInvoiceItemId, "bOpenAccForCompanies"));
                }
                catch { }
                if (bOpenAccForCompanies)
                    eClientAcc_Mode = eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount;
                else
                    eClientAcc_Mode = eClientAcc_Mode_t.AllInOneAccount;
            }
            // As with the other short parameters, null gives 0 and text that does not fit a short
            // leaves the field unchanged.
            try
            {
                iHPIndex = Convert.ToInt16(_DBInterface.GetParam(_iInvoiceItemId, "iHPIndex"));
            }
            catch { }
            try
            {
                iCountryCurrency = Convert.ToInt16(_DBInterface.GetParam(_iInvoiceItemId, "iCountryCurrency"));
            }
            catch { }

            try
            {
                // sBankKupa may become null here if GetParam returns null, replacing its
                // empty-string initializer.
                sBankKupa = _DBInterface.GetParam(_iInvoiceItemId, "BankAcc_0_0");
            }
            catch { }
        }
    }
}
