/*
 * Order type from the cash interface extended with a bClean flag.
 */
using EZCommon.Cash_Interface;

namespace GalvaRix.Cash {

    public class CCash_xOrders : bxOrders {
        public bool bClean;
    }

}
