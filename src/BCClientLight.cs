/*
 * Wraps a client record that is read from the database whenever a client id is assigned. Setting
 * iClientId calls Fill, which queries _DBInterface for the current item and client and copies the
 * first row into the backing fields that the read-only properties expose. Fill has three outcomes:
 * a found row is copied, a positive id with an empty result gets a placeholder client, and every
 * other case resets to client 0.
 */
using System;
using EZCommon;
using EZCommon.Cash_Interface;
using System.Data;

namespace GalvaRix
{
    public class CClientLight : BCClientLight
    {
        /// <summary>
        /// Database access used by Fill; the public constructor supplies it, and any nonzero client
        /// id assignment queries it.
        /// </summary>
        protected BCDBInterface _DBInterface;
        
        
        public string sFullName
        {
            get
            {
                return _sFullName;
            }
        }

        public string sTel1
        {
            get
            {
                return _sTel1;
            }
        }

        public bool bClientNoVat
        {
            get
            {
                return _bClientNoVat;
            }
        }

        public bool bVIP
        {
            get
            {
                return _bVIP;
            }
        }

        public eLang_t eLang
        {
            get
            {
                return _eLang;
            }
        }

        public string sAddress
        {
            get
            {
                return _sAddress;
            }
        }

        public string sID
        {
            get
            {
                return _sID;
            }
        }

        public string sHashClientId
        {
            get
            {
                return _sHashClientId;
            }
        }

        /// <summary>
        /// Every assignment, even of the same value, runs a new database read through Fill, so set
        /// iItemId first.
        /// </summary>
        public Int32 iClientId
        {
            get
            {
                return _iClientId;
            }
            set
            {
                this._iClientId = value;
                this.Fill();
            }
        }
        /// <summary>
        /// Changing the item id reloads nothing; it only affects the next Fill.
        /// </summary>
        public Int16 iItemId
        {
            get
            {
                return _iItemId;
            }
            set
            {
                this._iItemId = value;
            }
        }
        
        protected CClientLight()
        { }

        public CClientLight(Int16 a_iItemId, BCDBInterface a_DBInterface)
        {
            this._iItemId = a_iItemId;
            this._DBInterface = a_DBInterface;
        }
        
        void Fill()
        {
            // Id 0 skips the query and leaves the result null; the _iClientId > 0 tests below
            // short-circuit before the null is touched.
            DataSet dsResultSet = (_iClientId == 0) ? null : _DBInterface.dsClientLight(_iItemId, _iClientId);
            

            if (_iClientId > 0 && dsResultSet.Tables.Count > 0 && dsResultSet.Tables[0].Rows.Count > 0)
            {
                _sFullName  = dsResultSet.Tables[0].Rows[0]["sFullName"].ToString();

                // Address, ID, phone and hash columns are optional: a missing column throws, the
                // empty catch skips it, and the field keeps its previous value.
                try
                {
                    _sAddress   = dsResultSet.Tables[0].Rows[0]["sAddress"].ToString();
                }
                catch {}

                try
                {
                    _sID        = dsResultSet.Tables[0].Rows[0]["sID"].ToString();
                }
                catch { }

                try
                {
                    _sTel1      = dsResultSet.Tables[0].Rows[0]["sTel1"].ToString();
                }
                catch { }

                // These three columns are required; a missing column or a DBNull value throws out
                // of Fill and so out of the iClientId setter.
                _bClientNoVat   = Convert.ToBoolean(dsResultSet.Tables[0].Rows[0]["bNoVat"]);
                _eLang          = (eLang_t)Convert.ToInt32(dsResultSet.Tables[0].Rows[0]["iLang"]);
                _bVIP           = Convert.ToBoolean(dsResultSet.Tables[0].Rows[0]["bVIP"]);

                try
                {
                    _sHashClientId = dsResultSet.Tables[0].Rows[0]["sHashClientId"].ToString();
                }
                catch { }

            }
            else
            {
                // A positive id whose query returns a table with no rows keeps the id and gets a
                // fixed Hebrew placeholder name, Hebrew language and empty details.
                if (_iClientId > 0 && dsResultSet.Tables.Count > 0 && dsResultSet.Tables[0].Rows.Count == 0)
                {
                    _sFullName = "לקוח מזדמן";
                    _sTel1 = "";
                    _bClientNoVat = false;
                    _eLang = eLang_t.Hebrew;
                    _bVIP = false;
                    _sAddress = "";
                    _sID = "";
                    _sHashClientId = "";
                    return;
                }
                
                // Any other case, such as id 0, a negative id or a result with no tables, resets
                // the client id to 0 and clears the fields with English as the language.
                _iClientId = 0;
                _sFullName = "";
                _sTel1 = "";
                _bClientNoVat = false;
                _eLang = eLang_t.English;
                _bVIP = false;
                _sAddress = "";
                _sID = "";
                _sHashClientId = "";
            }
        }
    }
}
