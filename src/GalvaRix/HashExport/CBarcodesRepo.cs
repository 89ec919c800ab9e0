/*
 * Re-exposes HashExport.CBarcodesRepo under GalvaRix, forwarding the database interface, items,
 * language and item id unchanged to its base.
 */
using EZCommon;

namespace GalvaRix
{
    public class CBarcodesRepo : HashExport.CBarcodesRepo
    {
        public CBarcodesRepo(BCDBInterface a_DBInterface, CItems a_Items, eLang_t a_eLang, short a_iItemId)
            : base(a_DBInterface, a_Items, a_eLang, a_iItemId)
        {
        }
    }
}
