/*
 * Plain pair of a key and its display text, with no logic.
 */
namespace EZCommon
{
    public class CListItem
    {
        public string sKey;
        public string sText;
    }
}
