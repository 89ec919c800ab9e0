/*
 * A single currency option with value zero, which is also the enum default.
 */
namespace EZCommon
{
    public enum eCurOptions_t
    {
        eCurOptions_ShekelOnly = 0
    }
}
