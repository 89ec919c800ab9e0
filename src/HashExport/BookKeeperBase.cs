/*
 * Enumerations for bookkeeping export: debit or credit side, line kinds per target software,
 * software codes and client-account modes.
 */
namespace GalvaRix.HashExport
{
    public enum eDeditCredit_t { Debit, Credit };
    public enum eOneLineType_t { Income, Vat, ClientInv, Reciept, ClientReciept };
    public enum eNextERPLineType_t { Income, Vat, ClientInv, Reciept, ClientReciept };
    public enum eBosaNovaLineType_t { none, First };
    public enum eMoveIn_LineType_t { Invoice, Reciept, BantDeposit };

    /// <summary>
    /// The explicit codes skip 3 and 5, so a stored number converts only if it matches one of these
    /// exact values.
    /// </summary>
    public enum eBookKeeperSoftware_t
    {
        Hahsvshevet = 1,
        Hahsvshevet_Dos = 2,
        Zoom = 4,
        BosaNova = 6,
        One = 7,
        NextERP = 8
    };

    /// <summary>
    /// NoClientAcc is an alias with the same value as AllInOneAccount (0).
    /// </summary>
    public enum eClientAcc_Mode_t { AllInOneAccount, EachClientGetsAccount, Mix_OnlyMarkedGetsAccount, NoClientAcc = AllInOneAccount };
}
