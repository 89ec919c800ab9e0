/*
 * Re-exposes HashExport.CAccKupa under GalvaRix, forwarding the database interface to its base.
 */
using EZCommon;

namespace GalvaRix
{
    public class CAccKupa : HashExport.CAccKupa
    {
        public CAccKupa(BCDBInterface a_DBInterface)
            : base(a_DBInterface)
        {
        }
    }
}
