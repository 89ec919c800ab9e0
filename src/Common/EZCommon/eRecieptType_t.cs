/*
 * Receipt type codes 1 and 3; 2 is not defined.
 */
namespace EZCommon
{
    public enum eRecieptType_t
    {
        Invoice = 1,
        Credit = 3
    }
}
