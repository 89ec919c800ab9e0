/*
 * Data record of a meal count at one index of a reservation line.
 */
namespace EZCommon
{
    public class CMealPlanLine
    {
        public short iItemId;
        public int iReservationsLineId;
        public short iIndex;
        public short iMeals;
    }
}
