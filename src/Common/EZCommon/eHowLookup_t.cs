/*
 * Two lookup mode codes, 1 and 2; zero has no name.
 */
namespace EZCommon
{
    public enum eHowLookup_t
    {
        One = 1,
        Two = 2
    }
}
