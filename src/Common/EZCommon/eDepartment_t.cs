/*
 * Department codes 4, 5, 7, 17 and 98; no member has the value zero.
 */
namespace EZCommon
{
    public enum eDepartment_t
    {
        eDepartment_Meals = 4,
        eDepartment_Spa = 5,
        eDepartment_Restaurant = 7,
        eDepartment_Rooms = 17,
        eDepartment_OtherSales = 98
    }
}
