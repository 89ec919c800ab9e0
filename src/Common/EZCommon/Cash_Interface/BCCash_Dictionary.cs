using System;
using System.Collections.Generic;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Abstract cache of strings keyed by language and word, with Get, MarkDirty for one entry and
    /// a Clear that takes no item id.
    /// </summary>
    public abstract class BCCash_Dictionary : BCCash_Table
    {
        protected Dictionary<Tuple<eLang_t, string>, string> _Data = new Dictionary<Tuple<eLang_t, string>, string>();

        public abstract void Clear();

        public abstract string Get(eLang_t eLang, string sWord);

        public abstract void MarkDirty(eLang_t eLang, string sWord);
    }
}
