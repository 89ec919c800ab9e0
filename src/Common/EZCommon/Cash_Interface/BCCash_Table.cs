/*
 * Empty abstract base shared by every per-table cache class as their common type.
 */
namespace EZCommon.Cash_Interface
{
    public abstract class BCCash_Table
    {
    }
}
