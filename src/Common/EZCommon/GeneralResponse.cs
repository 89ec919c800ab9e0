/*
 * Error result carrier: bStatus is true only when iErr is zero, so a default instance reports
 * success.
 */
namespace EZCommon
{
    public class GeneralResponse
    {
        public int iErr;
        public string sErrMsg;

        public bool bStatus
        {
            get
            {
                return iErr == 0;
            }
        }
    }
}
