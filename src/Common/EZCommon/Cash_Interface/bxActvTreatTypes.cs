/*
 * Data record for one treatment type, cached by BCCash_ActvTreatTypes under iTreatId.
 */
using System;

namespace EZCommon.Cash_Interface
{
    public class bxActvTreatTypes
    {
        public Int16 iItemId;
        public Int32 iTreatId;
        public string sDesc;
        public string sColor;
        public bool bActive;
        public Int16 iDeptId;
    }
}
