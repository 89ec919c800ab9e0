using System;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// One parameter of an item, keyed by sParam, with a string value and a date value.
    /// </summary>
    public class bxParams
    {
        public Int16 iItemId;
        public string sParam;
        public string sValue;
        public DateTime dtValue;
    }
}
