/*
 * A single status, enNew, at 0, which is also the default value.
 */
namespace GalvaRix
{
    public enum eStatus
    {
        enNew = 0
    }
}
