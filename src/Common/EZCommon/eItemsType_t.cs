/*
 * Item selection scope codes 0 to 3, with All as zero.
 */
namespace EZCommon
{
    public enum eItemsType_t
    {
        All = 0,
        AllByParentDept = 1,
        Selected = 2,
        SingleExtra = 3
    }
}
