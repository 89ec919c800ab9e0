/*
 * Two languages; Default, Heb, HE and langHebrew all alias Hebrew, which is 0.
 */
namespace EZCommon
{
    public enum eLang_t
    {
        Hebrew = 0,
        English = 1,
        Default = Hebrew,
        Heb = Hebrew,
        HE = Hebrew,
        langHebrew = Hebrew,
        clsLanguageEng = English
    }
}
