/*
 * Tracks the agent chosen for one item and caches that agent's type, percentage and linked client
 * id, which are read from the database only when iAgentId changes to a new value.
 */
using System;
using System.Data;
using EZCommon;

namespace GalvaRix
{
    public class CAgentLignt
    {

        public CAgentLignt(BCDBInterface a_DBInterface, Int16 a_iItemId)
        {
            _DBInterface = a_DBInterface;
            _iItemId = a_iItemId;
        }
        public Int16 iAgentId
        {
            get
            {
                return _iAgentId;
            }
            set
            {
                // Assigning the current value does nothing, so a repeated id causes no query.
                if (this._iAgentId != value)
                {
                    // The parent item id is looked up once through WhoAmI and reused; it is
                    // fetched again only while it is still 0.
                    if (this._iParentItemId == 0)
                    {
                        CWhoAmI objLoc = _DBInterface.WhoAmI(this._iItemId);
                        this._iParentItemId = objLoc.iParentItemId;
                    }

                    if (value > 0)
                    {
                        // Agents are read under the parent item, not the item itself; only the
                        // first row is used, and an empty result throws at Rows[0].
                        DataSet dsRes = _DBInterface.dsAgents(this._iParentItemId, value);
                        DataRow drAgent = dsRes.Tables[0].Rows[0];
                        try
                        {

                            // An unreadable agent type falls back to Regular, while iClientId and
                            // cAgent have no fallback.
                            this._eAgentType = (eAgentType_t)Convert.ToInt32(drAgent["iAgentType"]);
                        }
                        catch
                        {
                            this._eAgentType = eAgentType_t.Regular;
                        }
                        this._iAgentClientId = Convert.ToInt32(drAgent["iClientId"]);
                        this._cAgentPercent = Convert.ToDecimal(drAgent["cAgent"]);
                    }
                    else
                    {
                        this._eAgentType = eAgentType_t.Regular;
                        this._iAgentClientId = 0;
                        this._cAgentPercent = 0;
                    }
                    // The id is stored last, so if a read above throws, the old id stays and
                    // assigning the same value again retries the load.
                    this._iAgentId = value;
                }
            }
        }
        public eAgentType_t eAgentType
        {
            get
            {
                return _eAgentType;
            }
            
        }
        public decimal cAgentPercent
        {
            get
            {
                return _cAgentPercent;
            }
        }
        public Int32 iAgentClientId
        {
            get
            {
                return _iAgentClientId;
            }
        }

        Int16 _iItemId;
        Int16 _iParentItemId;

        Int16 _iAgentId;
        eAgentType_t _eAgentType;
        decimal _cAgentPercent;
        Int32 _iAgentClientId;

        BCDBInterface _DBInterface;
    }
}
