/*
 * A single member, iIncludedInPackages, with the sentinel value -1.
 */
namespace EZCommon
{
    public enum eExtrasSpecialValue
    {
        iIncludedInPackages = -1
    }
}
