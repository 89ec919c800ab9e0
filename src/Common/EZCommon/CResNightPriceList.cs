/*
 * Wraps a database interface and an ArrayList, lst, which the constructor leaves null.
 */
using System.Collections;

namespace EZCommon
{
    public class CResNightPriceList
    {
        private BCDBInterface _DBInterface;
        public ArrayList lst;

        public CResNightPriceList(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
    }
}
