/*
 * Adapts one item's stored settings to IEzCreditServiceUser. Token support is read from and
 * written to the item's parameter named by EzCreditService.PciTokenParamName on every access, not
 * cached, while NeedToken is fixed at construction.
 */
using EZCommon;
using EzApi.Iface;

namespace GalvaRix.CreditCard
{
    public class CEzCreditServiceUser : IEzCreditServiceUser
    {
        private readonly BCDBInterface _DBInterface;
        private readonly short _iItemId;
        private readonly bool _bNeedToken;

        public CEzCreditServiceUser(BCDBInterface a_DBInterface, short a_iItemId, bool a_bNeedToken)
        {
            _DBInterface = a_DBInterface;
            _iItemId = a_iItemId;
            _bNeedToken = a_bNeedToken;
        }

        public bool CreditTokeSupport
        {
            // Only the exact text that true.ToString() produces, "True", counts as enabled;
            // "true", "1" or any other stored text reads as false.
            get { return _DBInterface.GetParam(_iItemId, EzCreditService.PciTokenParamName) == true.ToString(); }
            set { _DBInterface.SetParam(_iItemId, EzCreditService.PciTokenParamName, value.ToString()); }
        }

        public bool NeedToken
        {
            get { return _bNeedToken; }
        }
    }
}
