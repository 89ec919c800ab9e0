/*
 * Abstract contract for an activity list tied to an item and an adds line. Subclasses load, parse
 * and save the list and check vacancy.
 */
using System.Collections.Generic;

namespace EZCommon
{
    public abstract class BClstActivities
    {
        protected BCDBInterface _DBInterface;
        public List<BCActivityLine> lst;
        public short iItemId;
        public int iAddsLineId;
        public short iExtraId;

        public abstract bool InsUpd();
        public abstract bool LoadFromDB(short a_iItemId, int a_iAddsLineId);
        public abstract bool bVacancy(out int iResult);
        public abstract bool FromString(string sLstActivities);
    }
}
