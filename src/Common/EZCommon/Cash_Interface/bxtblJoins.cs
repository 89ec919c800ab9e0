/*
 * Record of six public fields with no logic; xtblJoins duplicates each one, field by field.
 */
using System;

namespace EZCommon.Cash_Interface
{
    public class bxtblJoins
    {
        public Int16 iItemId;
        public Int16 iJoinType;
        public Int32 iLeftId;
        public Int32 iRightId;
        public string sText;
        public bool bActive;
    }
}
