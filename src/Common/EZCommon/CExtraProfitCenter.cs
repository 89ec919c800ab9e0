/*
 * Data record assigning a percentage of an extra to one department.
 */
namespace EZCommon
{
    public class CExtraProfitCenter
    {
        public short iDeptId;
        public decimal cPercent;
    }
}
