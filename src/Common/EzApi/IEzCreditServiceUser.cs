/*
 * Contract for a credit service user: settable token support, read-only token need.
 */
namespace EzApi.Iface
{
    public interface IEzCreditServiceUser
    {
        bool CreditTokeSupport { get; set; }
        bool NeedToken { get; }
    }
}
