/*
 * Pairs a list of T values with a bClean flag; nothing here sets either.
 */
using System.Collections.Generic;

namespace EZCommon.Cash_Interface
{
    public class CCash_Index<T>
    {
        public bool bClean;
        public List<T> LinePoiters = new List<T>();
    }
}
