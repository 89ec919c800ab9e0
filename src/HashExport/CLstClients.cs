/*
 * Caches light client records by client id so each client is built only once against one database
 * interface.
 */
using System;
using System.Collections.Generic;
using EZCommon;

namespace GalvaRix.HashExport
{
    public class CLstClients
    {
        BCDBInterface _DBInterface = null;
        public CLstClients(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

       Dictionary<int, CClientLight> _lstClients = new Dictionary<int, CClientLight>();
        /// <summary>
        /// Id 0 yields null. A first request builds the client from the given item id, while later
        /// requests with the same id return that cached instance and ignore the item id passed.
        /// </summary>
        public CClientLight ClientDetails(Int16 iClientItemId, Int32 iClientId)
        {
            if(iClientId == 0)
            {
                return null;
			}
            CClientLight client;
            if (_lstClients.ContainsKey(iClientId))
            {
                client = _lstClients[iClientId];
			}
            else
            {
                client = new CClientLight(iClientItemId, _DBInterface);
                client.iClientId = iClientId;
                _lstClients.Add(iClientId, client);
            }
            return client;
        }
    }
}
