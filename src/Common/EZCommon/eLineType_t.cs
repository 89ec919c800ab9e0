/*
 * An enum with no named members, so only its implicit zero value exists.
 */
namespace EZCommon
{
    public enum eLineType_t
    {
    }
}
