/*
 * Price of one night at index iIndex of a reservation line, with guest counts by age group, board
 * base and a channel rate string.
 */
namespace EZCommon
{
    public class CResNightPrice
    {
        public short iItemId;
        public int iReservationsLineId;
        public short iIndex;
        public short iAdults;
        public short iChilds;
        public short iInfants;
        public eBoardBase_t eBoardBase;
        public decimal cPrice;
        public string sChnlRate = "";
    }
}
