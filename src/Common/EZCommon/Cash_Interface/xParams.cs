/*
 * Turns a bxParams into an xParams by copying iItemId, sParam, sValue and dtValue in the second
 * constructor.
 */
namespace EZCommon.Cash_Interface
{
    public class xParams : bxParams
    {
        public xParams()
        {
        }

        public xParams(bxParams ToCopy)
        {
            iItemId = ToCopy.iItemId;
            sParam = ToCopy.sParam;
            sValue = ToCopy.sValue;
            dtValue = ToCopy.dtValue;
        }
    }
}
