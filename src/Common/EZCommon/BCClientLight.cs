/*
 * Abstract holder of a reduced set of client fields, reachable only by derived classes through
 * protected fields and a protected constructor.
 */
using System;

namespace EZCommon.Cash_Interface
{
    public abstract class BCClientLight
    {
        protected Int32 _iClientId;
        protected Int16 _iItemId;
        protected string _sFullName;
        protected string _sTel1;
        protected string _sAddress;
        protected string _sID;
        protected string _sHashClientId;
        protected bool _bClientNoVat;
        protected bool _bVIP;
        protected eLang_t _eLang;

        protected BCClientLight()
        {
        }
    }
}
