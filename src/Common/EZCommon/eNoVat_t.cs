/*
 * A three-state VAT setting: NotSet is 0, so an unset field reads as NotSet.
 */
namespace EZCommon
{
    public enum eNoVat_t
    {
        NotSet = 0,
        No = 1,
        Yes = 2
    }
}
