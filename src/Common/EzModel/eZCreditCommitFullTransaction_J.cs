/*
 * Declares one named value, VerifyIfCreditCardExistsInPciSystem, equal to 2.
 */
namespace EzModel.Data.Types
{
    public enum eZCreditCommitFullTransaction_J
    {
        VerifyIfCreditCardExistsInPciSystem = 2
    }
}
