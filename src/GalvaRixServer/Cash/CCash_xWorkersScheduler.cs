/*
 * Extends bxWorkersScheduler with a single public bClean flag.
 */
using EZCommon.Cash_Interface;

namespace GalvaRix.Cash
{
    public class CCash_xWorkersScheduler : bxWorkersScheduler
    {
        public bool bClean;
    }
}
