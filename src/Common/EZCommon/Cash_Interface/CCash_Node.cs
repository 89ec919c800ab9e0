/*
 * Dictionary of lines by key, plus one clean flag for the whole set.
 */
using System.Collections.Generic;

namespace EZCommon.Cash_Interface
{
    public class CCash_Node<TKey, TLine>
    {
        public bool bClean;
        public Dictionary<TKey, TLine> lst = new Dictionary<TKey, TLine>();
    }
}
