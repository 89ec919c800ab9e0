/*
 * A single flag bit, 0x10 or 16, for testing a flag field with bitwise AND.
 */
namespace EZCommon
{
    public enum eItemBranchFlag
    {
        BranchDistinctName_10 = 0x10
    }
}
