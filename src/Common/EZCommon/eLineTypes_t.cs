/*
 * Two codes, 1 and 2, with Tsamir and XML as aliases for them.
 */
namespace EZCommon
{
    public enum eLineTypes_t
    {
        Mehir = 1,
        Main = 2,
        Tsamir = Mehir,
        XML = Main
    }
}
