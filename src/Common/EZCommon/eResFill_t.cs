/*
 * Fill state codes: NONE is 0 and DataRead is 1.
 */
namespace EZCommon
{
    public enum eResFill_t
    {
        NONE = 0,
        DataRead = 1
    }
}
