/*
 * Extends bxtblJoins with a public bClean flag that starts as false.
 */
using System;

namespace GalvaRix.Cash
{
    public class CCash_xtblJoins : EZCommon.Cash_Interface.bxtblJoins
    {
        public Boolean bClean = false;

        public CCash_xtblJoins()
            : base()
        {

        }
    }
}
