/*
 * A single order status code, inProcess, equal to 1.
 */
namespace EZCommon
{
    public enum eOrderStatus_t
    {
        inProcess = 1
    }
}
