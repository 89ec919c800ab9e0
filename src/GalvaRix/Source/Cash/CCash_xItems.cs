/*
 * Item type extending bxItemx with one added public bClean flag.
 */
using EZCommon;
using EZCommon.Cash_Interface;

namespace GalvaRix.Cash
{
    public class CCash_xItems: bxItemx
    {
        public bool bClean;

        public CCash_xItems()
        {
        }
    }
}
