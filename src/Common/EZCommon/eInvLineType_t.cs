/*
 * Two enums, each of which defines only the values 1 and 2; zero has no name.
 */
namespace EZCommon
{
    public enum eInvLineType_t
    {
        Room = 1,
        Package = 2
    }

    public enum SectionNumber_t
    {
        Room = 1,
        Additional = 2
    }
}
