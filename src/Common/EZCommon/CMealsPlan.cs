/*
 * Wraps a database interface and an ArrayList, lst, which the constructor leaves null.
 */
using System.Collections;

namespace EZCommon
{
    public class CMealsPlan
    {
        private BCDBInterface _DBInterface;
        public ArrayList lst;

        public CMealsPlan(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
    }
}
